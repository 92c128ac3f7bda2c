/*
 * Shows a street map of the assets behind a checksheet's indicator readings, with two dismissible
 * alert banners above it. The constructor stacks the two alerts and the map with no spacing
 * between them. Each alert's visibility and text are bound to one of the page's bool flags, and
 * its close button runs a command that clears that flag. Callers frame the map on a set of
 * readings with PositionMap and add one pin per reading with AddPin. Tapping a pin passes its
 * reading to the ChecksheetPageModel's ItemClickedCommand, so the page's binding context must be
 * that model when a pin is tapped.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Extensions;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Core.Converters;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Pages
{
  public sealed class MapPage : BaseInspectionsPage
    {       
        private Map Map { get; }
        
        public bool MapLocationErrorMessage { get; set; }
        
        public bool MapPositionErrorMessage { get; set; }

        private IAsyncCommand LocationErrorCommand { get; set; }

        private IAsyncCommand PositionErrorCommand { get; set; }

        /// <summary>
        /// locationServicesEnabled only decides whether the user's own location is drawn; both
        /// alert flags start false, so both banners start hidden.
        /// </summary>
        public MapPage(bool locationServicesEnabled)
        {
            MapLocationErrorMessage = false;
            MapPositionErrorMessage = false;

            Title = Inspections.Resources.ChecksheetMapTab;
            
            var layout = new StackLayout();
            
            Map = new Map
            {
                IsShowingUser = locationServicesEnabled,
                HasZoomEnabled = true,
                MapType = MapType.Street,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "checksheet_map_tab_id"
            };            
            
            // Each close command only resets its flag; the bound banner reacts through its
            // IsVisible binding.
            LocationErrorCommand = new AsyncCommand(() =>
            {
                MapLocationErrorMessage = false;
            });
            
            PositionErrorCommand = new AsyncCommand(() =>
            {
                MapPositionErrorMessage = false;
            });
            
            layout.Children.Add(CreateAlertView(nameof(MapLocationErrorMessage), Inspections.Resources.ChecksheetMapTabLocationNotEnabled, LocationErrorCommand));
            layout.Children.Add(CreateAlertView(nameof(MapPositionErrorMessage), Inspections.Resources.ChecksheetMapTabNoPosition, PositionErrorCommand));
            layout.Children.Add(Map);
            
            layout.Spacing = 0;
            
            Content = layout;    
        }
        
        /// <summary>
        /// path names one of this page's bool properties. It drives both the banner's visibility
        /// and, through BoolNullObjectConverter with message as the converter parameter, the label
        /// text.
        /// </summary>
        private View CreateAlertView(string path, string message, IAsyncCommand command)
        {          
            var alert = new StackLayout() { StyleClass = new List<string>{"Alert"}, BindingContext = this };
              
            alert.SetBinding(VisualElement.IsVisibleProperty, new Binding(path));
           
            var label = new Label { StyleClass = new List<string>{"Alert"}, BindingContext = this };
            label.SetBinding(Label.TextProperty, new Binding(path, BindingMode.Default, new BoolNullObjectConverter(), message));
            alert.Children.Add(label);
              
            var button = new ImageButton
            {
                StyleClass = new List<string>{"Alert"},
                Source = new FontImageSource
                {
                    FontFamily = "FontAwesomeSolid",
                    Glyph = "\uF057"
                },
                Command = command
            };
              
            // The close icon's colour comes from NotificationButtonColor on the templated parent,
            // not from this page.
            button.Source.SetBinding(FontImageSource.ColorProperty, new Binding("NotificationButtonColor", source: RelativeBindingSource.TemplatedParent));
            alert.Children.Add(button);

            return alert;
        }
     
        /// <summary>
        /// Centres the map between the extreme asset coordinates and pads the span by 20 percent.
        /// For example, latitudes 10 and 12 give a centre of 11 and a span of 2 × 1.2 = 2.4
        /// degrees.
        /// </summary>
        public void PositionMap(List<IndicatorReadingPageModel> readings) 
        {
            if (readings is null)
            {
                throw new ArgumentNullException(nameof(readings));
            }
            
            // Min and Max over nullable values skip nulls. An empty list or one with no
            // coordinates yields null bounds, and lat.Value below then throws.
            var sLatMin = readings.Min(x => x.Item.IndicatorToRead.ParentAsset.Latitude);
            var sLongMin = readings.Min(x => x.Item.IndicatorToRead.ParentAsset.Longitude);
            
            var sLatMax = readings.Max(x => x.Item.IndicatorToRead.ParentAsset.Latitude);
            var sLongMax = readings.Max(x => x.Item.IndicatorToRead.ParentAsset.Longitude);
            
            double? lat = (sLatMax + sLatMin) / 2;
            double? lon = (sLongMax + sLongMin) / 2;
                            
            var position = new Position(lat.Value, lon.Value);
            
            MapSpan span;

            // A single reading would give a zero span, so a 300 m radius is used instead. Two or
            // more readings at the same spot still take the span branch and get a zero-sized
            // region.
            if (readings.Count != 1)
            {
                span = new MapSpan(position, (sLatMax - sLatMin).Value * 1.2, (sLongMax - sLongMin).Value * 1.2);   
            }
            else
            {
                span = MapSpan.FromCenterAndRadius(position, Distance.FromMeters(300));
            }
                       
            Map.MoveToRegion(span);
        }

        /// <summary>
        /// A null reading is skipped. The asset must have both coordinates, because .Value is read
        /// without a check.
        /// </summary>
        public void AddPin(IndicatorReadingPageModel reading)
        {            
            if (reading is null)
            {
                return;
            }
            
            var position = new Position(reading.Item.IndicatorToRead.ParentAsset.Latitude.Value, reading.Item.IndicatorToRead.ParentAsset.Longitude.Value);
            
            var pin = new Pin { Type = PinType.Place, Position = position, Label = reading.Item.IndicatorToRead.ParentAsset.AssetTitle };

            // One args object is created per pin and captured by the handler, so every tap on that
            // pin reports the same reading.
            var args = new PinClickedEventArgs { Reading = reading };
            
            pin.MarkerClicked += (p, e) =>
            {
                OnClicked(pin, args);
            };
             
            Map.Pins.Add(pin);
        }
        
        /// <summary>
        /// Forwards the tapped pin's reading to the page model. The page itself handles no
        /// selection logic.
        /// </summary>
        private void OnClicked(object sender, PinClickedEventArgs e) 
        {
            var bindingContext = BindingContext as ChecksheetPageModel;
            
            bindingContext.ItemClickedCommand.Execute(e.Reading);
        }

        /// <summary>
        /// Private carrier that pairs a pin with its reading; it never leaves this page.
        /// </summary>
        private class  PinClickedEventArgs : EventArgs
        {
            public IndicatorReadingPageModel Reading { get; set; }
        }
    }
}
