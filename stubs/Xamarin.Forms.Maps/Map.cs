// Replacement for Xamarin.Forms.Maps 5.0 (not served): the Map view and its pins, holding what MapPage
// sets; a tap on a pin is SendMarkerClick, which raises MarkerClicked.
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;

namespace Xamarin.Forms.Maps
{
    /// <summary>
    /// This stub has only Street, while the public enum also has Satellite and Hybrid.
    /// </summary>
    public enum MapType
    {
        Street
    }

    /// <summary>
    /// This stub has only Place, while the public enum also has Generic, SavedPin and SearchResult.
    /// </summary>
    public enum PinType
    {
        Place
    }

    public class PinClickedEventArgs : EventArgs
    {
        /// <summary>Set by a handler to keep the pin's info window closed.</summary>
        public bool HideInfoWindow { get; set; }
    }

    public class Pin : Element
    {
        public static readonly BindableProperty TypeProperty =
            BindableProperty.Create(nameof(Type), typeof(PinType), typeof(Pin), PinType.Place);

        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(Position), typeof(Pin), default(Position));

        public static readonly BindableProperty LabelProperty =
            BindableProperty.Create(nameof(Label), typeof(string), typeof(Pin), default(string));

        public event EventHandler<PinClickedEventArgs> MarkerClicked;

        public PinType Type
        {
            get => (PinType)GetValue(TypeProperty);
            set => SetValue(TypeProperty, value);
        }

        public Position Position
        {
            get => (Position)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        /// <summary>What the platform calls when the marker is tapped; returns HideInfoWindow.</summary>
        public bool SendMarkerClick()
        {
            var args = new PinClickedEventArgs();
            MarkerClicked?.Invoke(this, args);
            return args.HideInfoWindow;
        }
    }

    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty HasZoomEnabledProperty =
            BindableProperty.Create(nameof(HasZoomEnabled), typeof(bool), typeof(Map), true);

        public static readonly BindableProperty MapTypeProperty =
            BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        private MapSpan _visibleRegion;

        public bool IsShowingUser
        {
            get => (bool)GetValue(IsShowingUserProperty);
            set => SetValue(IsShowingUserProperty, value);
        }

        public bool HasZoomEnabled
        {
            get => (bool)GetValue(HasZoomEnabledProperty);
            set => SetValue(HasZoomEnabledProperty, value);
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        /// <summary>The pins shown on the map (an ObservableCollection).</summary>
        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        /// <summary>The region last moved to, or null.</summary>
        public MapSpan VisibleRegion
        {
            get => _visibleRegion;
            private set
            {
                OnPropertyChanging();
                _visibleRegion = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Here VisibleRegion changes at once. In Xamarin.Forms.Maps, MoveToRegion only asks the
        /// renderer to move, and VisibleRegion follows later, when the platform map reports its
        /// region.
        /// </summary>
        public void MoveToRegion(MapSpan mapSpan)
        {
            VisibleRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }
    }
}
