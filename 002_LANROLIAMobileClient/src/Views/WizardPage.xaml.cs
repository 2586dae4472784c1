/*
 * Runs a step-by-step wizard on one page by walking a list of WizardEntry steps by index. Each
 * index change removes the current step's view and builds the new step's view from its factory
 * into ContentGrid. Steps can hide themselves through ShouldDisplayEntry, and the index setter and
 * SetNewContentView together skip hidden steps in the direction of travel. Each step's optional
 * IWizardPageControl is deactivated when the step is left. When a step is shown, its control is
 * activated with the wizard itself, through which it can move pages or toggle the Previous, Next
 * and Finished flags on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LANROLIA.Common.ViewHelpers;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace LANROLIA.MobileClient.Views
{
    //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class WizardPage : ContentPage, WizardPage.IWizardControl
    {
        /// <summary>
        /// Handed to the active step's page control. Each method posts its work through
        /// Device.BeginInvokeOnMainThread, so a control may call it from any thread.
        /// </summary>
        public interface IWizardControl
        {
            void ReEvaluateContent();
            void AllowNextPage(bool allow);
            void NextPage();
            void PreviousPage();
            void AllowPreviousPage(bool allow);
        }

        /// <summary>
        /// A step implements this to react to being shown or left. Activation comes after the view
        /// is added and the flags are computed, so flag changes requested from it override the
        /// defaults.
        /// </summary>
        public interface IWizardPageControl
        {
            void WizardPageActivated(IWizardControl wizardControl, View controlledView);
            void WizardPageDeactivated();
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region PreviousVisible

        /// <summary>
        ///    PreviousVisible
        /// </summary>
        /// 
        private bool m_previousVisible;
        /// <summary>
        /// The public name of the PreviousVisible property
        /// </summary>
        public const string PreviousVisiblePropertyName = "PreviousVisible";
        /// <summary>
        /// Set by SetNewContentView when any displayed entry lies before the current one, and by
        /// AllowPreviousPage. Like every flag setter here, it raises no notification when the value
        /// is unchanged.
        /// </summary>
        public bool PreviousVisible
        {
            get
            {
                return m_previousVisible;
            }
            set
            {
                if (m_previousVisible == value)
                {
                    return;
                }

                m_previousVisible = value;
                OnPropertyChanged(PreviousVisiblePropertyName);
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region NextVisible

        /// <summary>
        ///    NextVisible
        /// </summary>
        /// 
        private bool m_nextVisible;
        /// <summary>
        /// The public name of the NextVisible property
        /// </summary>
        public const string NextVisiblePropertyName = "NextVisible";
        /// <summary>
        /// True when some displayed entry follows the current one. FinishedVisible is derived as
        /// its negation each time a step is shown.
        /// </summary>
        public bool NextVisible
        {
            get
            {
                return m_nextVisible;
            }
            set
            {
                if (m_nextVisible == value)
                {
                    return;
                }

                m_nextVisible = value;
                OnPropertyChanged(NextVisiblePropertyName);
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region FinishedVisible

        /// <summary>
        ///    FinishedVisible
        /// </summary>
        /// 
        private bool m_finishedVisible;
        /// <summary>
        /// The public name of the FinishedVisible property
        /// </summary>
        public const string FinishedVisiblePropertyName = "FinishedVisible";
        /// <summary>
        /// On the last displayed step, AllowNextPage toggles this flag instead of NextVisible.
        /// </summary>
        public bool FinishedVisible
        {
            get
            {
                return m_finishedVisible;
            }
            set
            {
                if (m_finishedVisible == value)
                {
                    return;
                }

                m_finishedVisible = value;
                OnPropertyChanged(FinishedVisiblePropertyName);
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region HasTitle

        /// <summary>
        ///    HasTitle
        /// </summary>
        /// 
        private bool m_hasTitle;
        /// <summary>
        /// The public name of the HasTitle property
        /// </summary>
        public const string HasTitlePropertyName = "HasTitle";
        /// <summary>
        /// False when the current entry's title is null or empty, and after the no-entry branch,
        /// which sets Title to an empty string.
        /// </summary>
        public bool HasTitle
        {
            get
            {
                return m_hasTitle;
            }
            set
            {
                if (m_hasTitle == value)
                {
                    return;
                }

                m_hasTitle = value;
                OnPropertyChanged(HasTitlePropertyName);
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region ViewMargin

        /// <summary>
        ///    ViewMargin
        /// </summary>
        /// 
        private Thickness m_viewMargin;
        /// <summary>
        /// The public name of the ViewMargin property
        /// </summary>
        public const string ViewMarginPropertyName = "ViewMargin";
        /// <summary>
        /// Copied from the current entry's Margin; set to a zero Thickness when no entry is
        /// selected.
        /// </summary>
        public Thickness ViewMargin
        {
            get
            {
                return m_viewMargin;
            }
            set
            {
                if (m_viewMargin == value)
                {
                    return;
                }

                m_viewMargin = value;
                OnPropertyChanged(ViewMarginPropertyName);
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        public class WizardEntry
        {
            public IWizardPageControl PageControl { get; set; }
            /// <summary>
            /// Called every time the step is shown, including re-showing the same step, so each
            /// visit gets a new view.
            /// </summary>
            public Func<View> ViewFactoryFunc;
            public string Title { get; set; }
            public Thickness Margin { get; set; }
            /// <summary>
            /// Evaluated again at every navigation and at ReEvaluateContent, so a step can appear
            /// or disappear as conditions change.
            /// </summary>
            public Func<bool> ShouldDisplayEntry = () => true;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        private readonly Action m_wizardClosedAction;
        /// <summary>
        /// When true, the back button closes the wizard through m_wizardClosedAction; when false,
        /// it steps back one page.
        /// </summary>
        private readonly bool m_backButtonAllowed;
        private List<WizardEntry> m_entries = new List<WizardEntry>();
        /// <summary>
        /// With no close action and back allowed, a back press invokes nothing and is still
        /// consumed.
        /// </summary>
        public WizardPage() : this(null, true)
        {
        }

        public WizardPage(Action wizardClosedAction, bool backButtonAllowed)
        {
            m_wizardClosedAction = wizardClosedAction;
            m_backButtonAllowed = backButtonAllowed;

            InitializeComponent();

            // The page binds to its own properties, which is why each flag setter raises
            // OnPropertyChanged.
            BindingContext = this;

            // Only in the designer preview is a sample step picture put into the grid; at run time
            // the grid stays empty until Entries is assigned.
            if (DesignMode.IsDesignModeEnabled)
            {
                ContentGrid.Children.Add(new WizardShowPicture("WizardRequestHelp_1", true));
            }
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region Entries

        /// <summary>
        ///    Entries
        /// </summary>
        /// 
        public List<WizardEntry> Entries
        {
            get
            {
                return m_entries;
            }
            set
            {
                // Assigning a list resets the index to 0 and so shows its first displayed step at
                // once. Changing the items of the current list does not, and needs
                // ReEvaluateContent or a new assignment.
                m_entries = value;
                SelectedEntryIdx = 0;
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region SelectedEntryIdx

        /// <summary>
        ///    SelectedEntryIdx
        /// </summary>
        /// 
        private int m_selectedEntryIdx;
        public int SelectedEntryIdx
        {
            get
            {
                return m_selectedEntryIdx;
            }
            set
            {
                // Direction is read from the old index before it is overwritten and tells
                // SetNewContentView which way to skip hidden steps. Example: on the first Entries
                // assignment old and new are both 0, giving backward, so a hidden entry 0 leads to
                // -1 and then to the first displayed entry.
                bool valueIncreased = (m_selectedEntryIdx < value);

                // With no entries the index becomes -1, the shown step is left and no view is built.
                if ((m_entries == null) || (m_entries.Count == 0))
                {
                    m_selectedEntryIdx = -1;
                    SetNewContentView(valueIncreased);
                    return;
                }

                // Past the last entry the walk turns back to the last displayed one, before the first
                // it turns to the first displayed one; -1 only when none is displayed.
                m_selectedEntryIdx = (value >= m_entries.Count) ? m_entries.FindLastIndex(e => e.ShouldDisplayEntry())
                    : (value < 0) ? m_entries.FindIndex(e => e.ShouldDisplayEntry()) : value;
                // Example: with three displayed entries, Next on index 2 asks for 3, which maps
                // back to 2, so the last step's view is rebuilt in place.
                SetNewContentView(valueIncreased);
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        #region SelectedEntry

        /// <summary>
        ///    SelectedEntry
        /// </summary>
        /// 
        private WizardEntry m_selectedEntry;
        /// <summary>
        /// Null while no entry is selected and during the skip over a hidden entry.
        /// </summary>
        public WizardEntry SelectedEntry
        {
            get
            {
                return m_selectedEntry;
            }
        }

        #endregion

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        private void SetNewContentView(bool forward)
        {
            // The old step is left in this order: first its page control is told, then the view
            // being removed, and only then is the grid cleared.
            m_selectedEntry?.PageControl?.WizardPageDeactivated();
            (ContentGrid.Children.FirstOrDefault() as IManagedContentView)?.OnViewDisappeared();
            ContentGrid.Children.Clear();

            View newView = null;
            if (m_selectedEntryIdx > -1)
            {
                // A hidden entry is never shown. The setter is re-entered one step further in the
                // same direction, and this call returns before any visibility or title is touched.
                // The old step has been left above, so the re-entered call does not leave it again.
                if (!m_entries[m_selectedEntryIdx].ShouldDisplayEntry())
                {
                    m_selectedEntry = null;
                    int increment = forward ? 1 : -1;
                    SelectedEntryIdx = m_selectedEntryIdx + increment;
                    return;
                }

                m_selectedEntry = m_entries[m_selectedEntryIdx];
                ViewMargin = m_selectedEntry.Margin;
                newView = m_selectedEntry.ViewFactoryFunc();
                ContentGrid.Children.Add(newView);
                (newView as IManagedContentView)?.OnViewAppeared();

                // Previous is offered only when a displayed entry exists before this one. Example:
                // with entry 0 hidden and the wizard at index 1, the loop finds none and
                // PreviousVisible becomes false.
                bool shouldDisplayEntry = false;
                for (int i = m_selectedEntryIdx - 1; i >= 0; i--)
                {
                    if (m_entries[i].ShouldDisplayEntry())
                    {
                        shouldDisplayEntry = true;
                        break;
                    }
                }
                PreviousVisible = shouldDisplayEntry;

                // The same scan runs forward; it finds nothing on the last displayed entry, which
                // makes Finished visible below.
                shouldDisplayEntry = false;
                for (int i = m_selectedEntryIdx + 1; i < m_entries.Count; i++)
                {
                    if (m_entries[i].ShouldDisplayEntry())
                    {
                        shouldDisplayEntry = true;
                        break;
                    }
                }
                NextVisible = shouldDisplayEntry;

                // Sets the ContentPage title shown for the step.
                Title = m_selectedEntry.Title;
                HasTitle = !String.IsNullOrEmpty(Title);
            }
            else
            {
                // Reached for an empty or null list, or when every entry is hidden. NextVisible
                // false here makes FinishedVisible true, so an empty wizard offers only Finished.
                m_selectedEntry = null;
                PreviousVisible = false;
                NextVisible = false;
                Title = String.Empty;
                ViewMargin = new Thickness(0);
            }

            // Finished replaces Next on the last displayed step. m_isLastPageSelected keeps this
            // so AllowNextPage can still tell which button it controls after either flag has been
            // toggled.
            FinishedVisible = !NextVisible;
            m_isLastPageSelected = FinishedVisible;

            // Runs last, so the control receives the view just built and sees the computed flags.
            // It is skipped when no entry is selected.
            m_selectedEntry?.PageControl?.WizardPageActivated(this, newView);
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        protected override void OnDisappearing()
        {
            (ContentGrid.Children.FirstOrDefault() as IManagedContentView)?.OnViewDisappeared();
            // The page leaving the screen is passed on to the current step's view when that view
            // is an IManagedContentView.
            base.OnDisappearing();
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        protected override bool OnBackButtonPressed()
        {
            // Both branches return true, which consumes the press, so the platform does not pop
            // the page on its own.
            if (m_backButtonAllowed)
            {
                m_wizardClosedAction?.Invoke();
                return true;
            }

            OnPrevious();
            return true;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        private void OnPrevious()
        {
            // Nothing happens at index 0 or with no selection (-1). From index 1 with a hidden
            // entry 0, the move to 0 skips backward to -1, which clamps to the first displayed
            // entry, so step 1 is rebuilt.
            if (SelectedEntryIdx <= 0) return;

            SelectedEntryIdx--;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        private void OnNext()
        {
            // Past the last entry, the setter clamps back to the last displayed one.
            SelectedEntryIdx++;
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        private void OnFinished()
        {
            // The page does not pop itself; closing is left entirely to the caller's action.
            m_wizardClosedAction?.Invoke();
        }

        //////////////////////////////////////////////////////////////////////////////////////////////////////////////////
        private bool m_isLastPageSelected;
        #region Implementation of IWizardControl
        /// <summary>
        /// Rebuilds the current step as if moving forward. If its entry has since become hidden,
        /// the wizard moves to the next displayed one, or back to the last displayed one when none
        /// follows.
        /// </summary>
        public void ReEvaluateContent()
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    SetNewContentView(true);
                }
            );
        }
        public void NextPage()
        {
            // Posted, so the index change happens after any code running on the UI thread, such as
            // an activation callback, returns.
            Device.BeginInvokeOnMainThread(OnNext);
        }
        public void AllowNextPage(bool allow)
        {
            // A page control passes false to block moving on and true to allow it again. Either
            // call affects whichever of Next or Finished the current step offers.
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    if (m_isLastPageSelected)
                    {
                        FinishedVisible = allow;
                    }
                    else
                    {
                        NextVisible = allow;
                    }
                }
            );
        }
        public void PreviousPage()
        {
            // Uses the same guard as the back button: no move at index 0 or below.
            Device.BeginInvokeOnMainThread(OnPrevious);
        }
        public void AllowPreviousPage(bool allow)
        {
            Device.BeginInvokeOnMainThread(
                () =>
                {
                    // Only the flag changes. PreviousPage and a back press with
                    // m_backButtonAllowed false still call OnPrevious regardless of it.
                    PreviousVisible = allow;
                }
            );
        }
        #endregion
    }
}
