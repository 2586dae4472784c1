/*
 * Nested types of the FirstAiderDetails page that keep three bindable slots filled with the
 * nearest first aiders. FAInfo wraps a RescueManagerFirstAiderInfo and raises change notifications
 * for HasFirstAider and Time; it forwards changes of its inner info as Time changes only while its
 * sub-element reactions are active. InfoUpdater starts a background loop as soon as it is
 * constructed. Once a second the loop snapshots the rescue manager's first aiders, publishes their
 * count, sorts them by ascending distance and copies the nearest three into the page's Info1 to
 * Info3. Disposing the updater cancels the loop and waits for it.
 */
using LANROLIA.Common;
using LANROLIA.Common.PositionUtils;
using LANROLIA.Common.ViewHelpers;
using LANROLIA.MobileClient.AppControl;
using LANROLIA.MobileClient.Resources;
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    public partial class FirstAiderDetails : ContentPage
    {
        public class FAInfo : INotifyPropertyChanged, ISubElementDependent
        {
            /// <summary>
            /// The slot's data is copied into this instance rather than replacing it, so a handler
            /// attached by ActivateSubElementChangeReactions keeps receiving its changes.
            /// </summary>
            public RescueManagerFirstAiderInfo FAI { get; private set; } = new RescueManagerFirstAiderInfo();
            private bool m_hasFirstAider;

            public FAInfo() { }

            /// <summary>
            /// Any change on the inner info, such as Distance or State, is reported as a Time
            /// change because Time is derived from both.
            /// </summary>
            void OnFAICHanged(object sender, PropertyChangedEventArgs e)
            {
                OnPropertyChanged(TimePropertyName);
            }

            public bool HasFirstAider
            {
                get => m_hasFirstAider;
                // The equality check keeps the once-a-second update from re-raising the
                // notification while a slot stays filled.
                set { if (m_hasFirstAider == value) return; m_hasFirstAider = value; OnPropertyChanged(HasFirstAiderPropertyName); }
            }

            public double TimeToSite => LocationUtils.GetAverageTimeFromDistance(FAI.Distance, true);

            /// <summary>
            /// A first aider in the Helping state shows the site-reached text; any other state
            /// shows TimeToSite formatted into the approximate-time text.
            /// </summary>
            public string Time => FAI.State == RescueManagerFirstAiderInfo.EFirstAiderState.Helping
                    ? AppResources.FirstAiderDetails_SiteReached
                    : string.Format(AppResources.FirstAiderDetails_ApproxTime, TimeToSite);

            public const string HasFirstAiderPropertyName = "HasFirstAider";
            public const string TimePropertyName = "Time";

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            public void ActivateSubElementChangeReactions()
            {
                // Each call adds another handler, so calls should be paired with
                // DeactivateSubElementChangeReactions.
                FAI.PropertyChanged += OnFAICHanged;
            }

            public void DeactivateSubElementChangeReactions()
            {
                FAI.PropertyChanged -= OnFAICHanged;
            }
        }

        private class InfoUpdater : IDisposable
        {
            private Serilog.ILogger ClassLog = Log.ForContext<InfoUpdater>();

            private readonly FirstAiderDetails m_page;
            private readonly CancellationTokenSource m_cancelSource;
            private readonly CancellationToken m_cancelToken;
            private Task m_task;

            public InfoUpdater(FirstAiderDetails page)
            {
                m_page = page;
                m_cancelSource = new CancellationTokenSource();
                m_cancelToken = m_cancelSource.Token;
                // The loop runs on the thread pool from construction, so the page's AppControl and
                // Info slots must already be usable.
                m_task = Task.Run(() => UpdateFirstAiderInfo());
            }
            
            public void Dispose()
            {
                m_cancelSource.Cancel();
                // The delay is not tied to the token, so this wait can block for up to about a
                // second before the loop sees the cancellation.
                m_task.Wait();
                m_cancelSource.Dispose();
            }

            private async Task UpdateFirstAiderInfo()
            {
                while (!m_cancelToken.IsCancellationRequested)
                {
                    try
                    {
                        // Sorting works on this copy, leaving the rescue manager's collection
                        // unchanged.
                        List<RescueManagerFirstAiderInfo> list = m_page.AppControl.RescueManager.FirstAiderInfos.ToList();

                        m_page.NumberOfFirstAiders = list.Count.ToString();

                        list.Sort((RescueManagerFirstAiderInfo a, RescueManagerFirstAiderInfo b) =>
                        {
                            // Equal distances compare as 0, so the order of ties is not defined.
                            if (a.Distance == b.Distance) return 0;
                            return a.Distance < b.Distance ? -1 : 1;
                        });

                        ProcessFAI(m_page.Info1, list, 0);
                        ProcessFAI(m_page.Info2, list, 1);
                        ProcessFAI(m_page.Info3, list, 2);
                    }
                    catch (Exception ex)
                    {
                        // A failed pass is logged and the loop tries again on the next pass.
                        ClassLog.Error(ex, "Updating the first aider info failed");
                    }

                    await Task.Delay(1000);
                }
            }

            private void ProcessFAI(FAInfo info, List<RescueManagerFirstAiderInfo> list, int idx)
            {
                // With two first aiders and idx 2, the test 2 >= 3 fails, so Info3 is cleared and
                // marked empty.
                if (list.Count >= (idx + 1))
                {
                    info.FAI.CopyFrom(list[idx]);
                    info.HasFirstAider = true;
                }
                else
                {
                    info.FAI.Clear();
                    info.HasFirstAider = false;
                }
            }
        }

    }
}
