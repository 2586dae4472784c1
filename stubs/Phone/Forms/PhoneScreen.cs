// Stand-in for what a Xamarin.Forms platform does with the pages it shows (renderers, the activity's Back
// key): the pages of the attached Application (main page and modal pages) or pages shown on their own
// get IsPlatformEnabled (so DisplayAlert reaches the phone), are laid out on a phone-sized screen, and
// get Appearing/Disappearing as they come on top of the screen or leave it.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace PhoneStandIn
{
    public static class PhoneScreen
    {
        /// <summary>
        /// Screen width in dp.
        /// </summary>
        public const double Width = 360;

        /// <summary>
        /// Screen height in dp.
        /// </summary>
        public const double Height = 640;

        /// <summary>
        /// Share of the screen width the flyout takes when it is open.
        /// </summary>
        private const double c_flyoutWidthShare = 0.8;

        private static readonly object s_lock = new object();
        private static readonly string[] s_structureProperties = { "MainPage", "CurrentPage", "Detail", "Flyout", "IsPresented" };

        private static Application s_application;
        private static readonly List<Page> s_pagesShownAlone = new List<Page>();
        private static List<Page> s_visible = new List<Page>();
        private static readonly ConditionalWeakTable<Element, object> s_watched = new ConditionalWeakTable<Element, object>();

        /// <summary>
        /// Raised after the pages on the screen changed (a page pushed or popped, a new main page, the
        /// flyout opened ...).
        /// </summary>
        public static event Action Changed;

        /// <summary>
        /// The application whose pages are shown, null before <see cref="Attach"/>.
        /// </summary>
        public static Application Application
        {
            get { lock (s_lock) { return s_application; } }
        }

        /// <summary>
        /// Shows the application's pages (its main page, its modal pages) from now on, as a platform does
        /// once the application is loaded. Starts the headless platform if that was not done.
        /// </summary>
        public static void Attach(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            Forms.Init();
            lock (s_lock)
            {
                if (s_application == application)
                {
                    return;
                }
                if (s_application != null)
                {
                    s_application.PropertyChanged -= OnStructureChanged;
                    s_application.ModalPushed -= OnModalChanged;
                    s_application.ModalPopped -= OnModalChanged;
                    s_application.DescendantAdded -= OnDescendantAdded;
                }
                s_application = application;
                application.PropertyChanged += OnStructureChanged;
                application.ModalPushed += OnModalChanged;
                application.ModalPopped += OnModalChanged;
                application.DescendantAdded += OnDescendantAdded;
            }
            Refresh();
        }

        /// <summary>
        /// Shows a page on its own, above the application's pages (e.g. a page a test builds).
        /// </summary>
        public static void Show(Page page)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            Forms.Init();
            lock (s_lock)
            {
                if (s_pagesShownAlone.Contains(page))
                {
                    return;
                }
                s_pagesShownAlone.Add(page);
                page.DescendantAdded += OnDescendantAdded;
            }
            Refresh();
        }

        /// <summary>
        /// Takes a page shown on its own off the screen.
        /// </summary>
        public static void Hide(Page page)
        {
            lock (s_lock)
            {
                if (!s_pagesShownAlone.Remove(page))
                {
                    return;
                }
                page.DescendantAdded -= OnDescendantAdded;
            }
            Refresh();
        }

        /// <summary>
        /// The page filling the screen: the last page shown on its own, else the application's top modal
        /// page, else its main page; null when nothing is shown.
        /// </summary>
        public static Page TopPage
        {
            get { lock (s_lock) { return TopPageLocked(); } }
        }

        /// <summary>
        /// The page the user sees on top: <see cref="TopPage"/>, and inside it the open flyout or the
        /// flyout's detail, the current page of a navigation or tabbed page, and so on.
        /// </summary>
        public static Page VisiblePage
        {
            get
            {
                var page = TopPage;
                while (page != null)
                {
                    Page inner;
                    if (page is FlyoutPage flyoutPage)
                    {
                        inner = flyoutPage.IsPresented ? flyoutPage.Flyout : flyoutPage.Detail;
                    }
                    else
                    {
                        inner = (page as IPageContainer<Page>)?.CurrentPage;
                    }
                    if (inner == null)
                    {
                        return page;
                    }
                    page = inner;
                }
                return null;
            }
        }

        /// <summary>
        /// The pages on the screen now (they had Appearing and not yet Disappearing), outermost first.
        /// </summary>
        public static IReadOnlyList<Page> ShownPages
        {
            get { lock (s_lock) { return s_visible.ToList(); } }
        }

        /// <summary>
        /// The phone's Back key: closes the open dialog, else lets the top page handle it (a navigation page
        /// goes back, a flyout closes); a modal page that does not handle it is popped. False when nothing
        /// handled it, so the app goes to the background.
        /// </summary>
        public static bool PressBack()
        {
            var dialog = PhoneState.TopDialog;
            if (dialog != null)
            {
                dialog.Dismiss();
                return true;
            }
            Page top;
            Application application;
            bool isModal;
            lock (s_lock)
            {
                top = TopPageLocked();
                application = s_application;
                isModal = s_pagesShownAlone.Count == 0 && application != null && application.NavigationProxy.ModalStack.Count > 0;
            }
            if (top == null)
            {
                return false;
            }
            var handled = false;
            HeadlessSynchronizationContext.Invoke(() => handled = top.SendBackButtonPressed());
            if (handled)
            {
                return true;
            }
            if (isModal)
            {
                application.NavigationProxy.PopModalAsync();
                return true;
            }
            PhoneState.Request(PhoneRequest.App, "moved to the background");
            return false;
        }

        /// <summary>
        /// Works out again which pages are on the screen: enables and lays out new pages, sends Disappearing
        /// to pages that left the screen and Appearing to pages that came on it. Called on every change the
        /// screen watches; call it after changing shown pages in a way it does not watch.
        /// </summary>
        public static void Refresh()
        {
            List<Page> roots;
            Page top;
            lock (s_lock)
            {
                roots = new List<Page>(s_pagesShownAlone);
                if (s_application != null)
                {
                    if (s_application.MainPage != null)
                    {
                        roots.Add(s_application.MainPage);
                    }
                    roots.AddRange(s_application.NavigationProxy.ModalStack);
                }
                top = TopPageLocked();
            }
            foreach (var root in roots)
            {
                Enable(root);
            }
            var visible = new List<Page>();
            if (top != null)
            {
                CollectShown(top, visible);
                LayOut(top, visible);
            }

            List<Page> gone;
            List<Page> come;
            lock (s_lock)
            {
                gone = s_visible.Where(p => !visible.Contains(p)).Reverse().ToList();
                come = visible.Where(p => !s_visible.Contains(p)).ToList();
                s_visible = visible;
            }

            // A page's handler may change the screen again (and refresh it): only pages that are still
            // (or no longer) shown get their event.
            foreach (var page in gone)
            {
                if (!IsShown(page))
                {
                    page.SendDisappearing();
                }
            }
            foreach (var page in come)
            {
                if (IsShown(page))
                {
                    page.SendAppearing();
                }
            }
            if (gone.Count > 0 || come.Count > 0)
            {
                Changed?.Invoke();
            }
        }

        private static bool IsShown(Page page)
        {
            lock (s_lock)
            {
                return s_visible.Contains(page);
            }
        }

        private static Page TopPageLocked()
        {
            if (s_pagesShownAlone.Count > 0)
            {
                return s_pagesShownAlone[s_pagesShownAlone.Count - 1];
            }
            if (s_application == null)
            {
                return null;
            }
            var modals = s_application.NavigationProxy.ModalStack;
            return modals.Count > 0 ? modals[modals.Count - 1] : s_application.MainPage;
        }

        /// <summary>
        /// The page and the pages shown inside it: both parts of a flyout page (the flyout is laid beside
        /// the detail and slides in), the current page of a navigation or tabbed page.
        /// </summary>
        private static void CollectShown(Page page, List<Page> shown)
        {
            shown.Add(page);
            if (page is FlyoutPage flyoutPage)
            {
                if (flyoutPage.Flyout != null)
                {
                    CollectShown(flyoutPage.Flyout, shown);
                }
                if (flyoutPage.Detail != null)
                {
                    CollectShown(flyoutPage.Detail, shown);
                }
            }
            else if (page is IPageContainer<Page> container && container.CurrentPage != null)
            {
                CollectShown(container.CurrentPage, shown);
            }
        }

        /// <summary>
        /// Marks the element and everything in it as having a platform (as renderers do) and watches the
        /// pages for changes of what they show.
        /// </summary>
        private static void Enable(Element element)
        {
            if (element is VisualElement visualElement && !visualElement.IsPlatformEnabled)
            {
                visualElement.IsPlatformEnabled = true;
            }
            if (element is Page && !s_watched.TryGetValue(element, out _))
            {
                s_watched.Add(element, null);
                element.PropertyChanged += OnStructureChanged;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                Enable(child);
            }
        }

        /// <summary>
        /// Lays the top page out on the screen and each page shown in it inside its parent (a page pushed
        /// since has no size yet).
        /// </summary>
        private static void LayOut(Page top, List<Page> shown)
        {
            var screen = new Rectangle(0, 0, Width, Height);
            foreach (var flyoutPage in EnumeratePages(top).OfType<FlyoutPage>())
            {
                IFlyoutPageController controller = flyoutPage;
                controller.FlyoutBounds = new Rectangle(0, 0, Width * c_flyoutWidthShare, Height);
                controller.DetailBounds = screen;
            }
            if (top.Bounds != screen)
            {
                top.Layout(screen);
            }
            foreach (var page in shown.Where(p => p.Width >= 0 && p.Height >= 0))
            {
                page.ForceLayout();
            }
        }

        private static IEnumerable<Page> EnumeratePages(Element element)
        {
            if (element is Page page)
            {
                yield return page;
            }
            foreach (var child in ((IElementController)element).LogicalChildren.ToList())
            {
                foreach (var inner in EnumeratePages(child))
                {
                    yield return inner;
                }
            }
        }

        private static void OnStructureChanged(object sender, PropertyChangedEventArgs e)
        {
            if (s_structureProperties.Contains(e.PropertyName))
            {
                Refresh();
            }
        }

        private static void OnModalChanged(object sender, EventArgs e)
        {
            Refresh();
        }

        private static void OnDescendantAdded(object sender, ElementEventArgs e)
        {
            Enable(e.Element);
        }
    }
}
