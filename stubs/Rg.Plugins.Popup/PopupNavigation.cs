// Replacement for Rg.Plugins.Popup 2.x (not served): the popup stack (PopupNavigation.Instance). Pages are
// shown immediately; `animate` is accepted and ignored.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Contracts;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Contracts
{
    public interface IPopupNavigation
    {
        /// <summary>Open popups, bottom first; the last one is on top.</summary>
        IReadOnlyList<PopupPage> PopupStack { get; }

        Task PushAsync(PopupPage page, bool animate = true);

        Task PopAsync(bool animate = true);

        Task RemovePageAsync(PopupPage page, bool animate = true);
    }
}

namespace Rg.Plugins.Popup.Services
{
    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        private sealed class PopupStackNavigation : IPopupNavigation
        {
            private readonly object _gate = new object();
            private readonly List<PopupPage> _stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get { lock (_gate) { return _stack.ToArray(); } }
            }

            /// <summary>
            /// Puts the page on top, parents it to the application (so app resources and
            /// DynamicResource resolve) and raises its Appearing.
            /// </summary>
            public Task PushAsync(PopupPage page, bool animate = true)
            {
                if (page == null)
                {
                    throw new ArgumentNullException(nameof(page));
                }

                lock (_gate)
                {
                    if (_stack.Contains(page))
                    {
                        throw new InvalidOperationException("The page has been pushed already. Pop or remove the page before to push it again");
                    }

                    _stack.Add(page);
                }

                page.Parent = Application.Current;
                page.SendAppearing();
                return Task.CompletedTask;
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage top;
                lock (_gate)
                {
                    top = _stack.LastOrDefault();
                }

                if (top == null)
                {
                    throw new IndexOutOfRangeException("No Page in PopupStack");
                }

                return RemovePageAsync(top, animate);
            }

            /// <summary>Takes the page off the stack, raises its Disappearing and unparents it.</summary>
            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                if (page == null)
                {
                    throw new ArgumentNullException(nameof(page));
                }

                lock (_gate)
                {
                    if (!_stack.Remove(page))
                    {
                        throw new InvalidOperationException("The page has not been pushed yet or has been removed already");
                    }
                }

                page.SendDisappearing();
                if (ReferenceEquals(page.Parent, Application.Current))
                {
                    page.Parent = null;
                }

                return Task.CompletedTask;
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>Holds the namespace BaseMarkAvailabilityPageModel imports; nothing calls its INavigation extensions.</summary>
    public static class PopupNavigationExtensions { }
}
