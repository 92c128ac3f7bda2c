/*
 * Adds and removes a checksheet's work request tab and document tab as two bindable bool
 * properties change. Each change handler acts only when the page is a MultiPage with a binding
 * context set. On true it queues a new tab onto the main thread, taking its icon from the
 * ChecksheetPageModel. On false it queues removal of every child of that tab's page type. The two
 * tabs are handled independently, and each new tab goes after the existing children, so tabs
 * appear in the order they become visible.
 */
using System;
using Xamarin.Forms;
using System.Collections.Generic;
using System.Linq;

using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.Pages;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Interfaces;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Pages
{
    public class InspectionsTabbedPage : BaseTabbedPage, IChecksheetPage
    {
        /// <summary>
        /// Setting this to true adds the work request tab; setting it to false removes it. The
        /// handler runs only when the value actually changes, so setting true twice in a row fires
        /// it once.
        /// </summary>
        public static readonly BindableProperty WorkRequestVisibleProperty =
            BindableProperty.Create(
              "WorkRequestVisible",
              typeof(bool),
              typeof(ChecksheetPage),
              propertyChanged: OnWorkRequestIsVisiblePropertyChanged);

        public bool WorkRequestVisible
        {
            get => (bool)GetValue(WorkRequestVisibleProperty);
            set => SetValue(WorkRequestVisibleProperty, value);
        }

        /// <summary>
        /// Static callback shared by every instance; the page whose property changed arrives as
        /// bindable.
        /// </summary>
        private static void OnWorkRequestIsVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MultiPage<Page> control)
            {
                // With no binding context the change is ignored and nothing is added or removed. A
                // property set to true before the context exists therefore shows no tab until it
                // changes again.
                if (control?.BindingContext is null)
                    return;
                
                if (newValue is bool isVisible && isVisible)
                {
                    // The add is queued on the main thread, so the tab appears after this handler
                    // returns, not within it.
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Insert the checksheet work request page
                        control.Children?.Add(new ChecksheetWorkRequestPage
                        {
                            Title = Inspections.Resources.ChecksheetWorkRequestTab,
                            AutomationId = "checksheet_work_request_tab_id",
                            IconImageSource = (control.BindingContext as ChecksheetPageModel)?.WorkRequestIconSource
                        });
                    });
                }
                else
                {
                    // An empty or missing child list means there is nothing to remove.
                    if (control?.Children is null || !control.Children.Any())
                        return;
                    
                    // Remove the work request page if it's in the list
                    foreach (var p in control.Children)
                    {
                        if (p is ChecksheetWorkRequestPage && control.Children.Contains(p))
                        {
                            // Removal is queued rather than done inline, so the Children list is
                            // not changed while this foreach is still enumerating it.
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                control.Children.Remove(p);
                            });
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors WorkRequestVisibleProperty for the document tab, with the same add and remove
        /// rules.
        /// </summary>
        public static readonly BindableProperty ChecksheetDocumentVisibleProperty =
            BindableProperty.Create(
              "ChecksheetDocumentVisible",
              typeof(bool),
              typeof(ChecksheetPage),
              propertyChanged: OnChecksheetDocumentIsVisiblePropertyChanged);

        public bool ChecksheetDocumentVisible
        {
            get => (bool)GetValue(ChecksheetDocumentVisibleProperty);
            set => SetValue(ChecksheetDocumentVisibleProperty, value);
        }

        /// <summary>
        /// Same flow as the work request handler, but it matches ChecksheetDocumentPage and takes
        /// DocumentIconSource from the page model.
        /// </summary>
        private static void OnChecksheetDocumentIsVisiblePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is MultiPage<Page> control)
            {
                if (control?.BindingContext is null)
                    return;
                
                if (newValue is bool isVisible && isVisible)
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Insert the checksheet document page
                        control.Children?.Add(new ChecksheetDocumentPage
                        {
                            Title = Inspections.Resources.ChecksheetDocumentTab,
                            AutomationId = "checksheet_document_tab_id",
                            IconImageSource = (control.BindingContext as ChecksheetPageModel)?.DocumentIconSource
                        });
                    });
                }
                else
                {
                    if (control?.Children is null || !control.Children.Any())
                        return;
                    
                    // Remove the document page if it's in the list
                    foreach (var p in control.Children)
                    {
                        // Every ChecksheetDocumentPage child is matched, so all such tabs are
                        // removed if more than one was added.
                        if (p is ChecksheetDocumentPage && control.Children.Contains(p))
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                control.Children.Remove(p);
                            });
                        }
                    }
                }
            }
        }
    }
}
