/*
 * Behaviors that tie an entry or a switch to a nullable value on the page model through two-way
 * bindable properties. The generic base copies the attached element's binding context and follows
 * its changes, so bindings set on the behavior resolve against the element's model. Each derived
 * behavior reacts both to its control's event and to its property's change callback, and sets a
 * private flag around its own write so that one path does not re-enter the other.
 */
using System;
using System.Globalization;
using Gallenex.Mobile.Core.Styles;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.Behaviors
{
    /// <summary>A behavior whose bindings resolve against the binding context of the element it is attached to.</summary>
    public abstract class BoundBehavior<T> : Behavior<T> where T : BindableObject
    {
        /// <summary>
        /// Set only while the behavior is attached; derived code checks it because property
        /// callbacks can fire before attach or after detach.
        /// </summary>
        protected T Element { get; private set; }

        protected override void OnAttachedTo(T bindable)
        {
            base.OnAttachedTo(bindable);
            Element = bindable;
            // A behavior is not part of the element's tree and inherits no binding context, so
            // without this copy its bindings would have no source.
            BindingContext = bindable.BindingContext;
            bindable.BindingContextChanged += FollowContext;
        }

        protected override void OnDetachingFrom(T bindable)
        {
            bindable.BindingContextChanged -= FollowContext;
            BindingContext = null;
            Element = null;
            base.OnDetachingFrom(bindable);
        }

        private void FollowContext(object sender, EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;
    }

    /// <summary>
    /// Checks the number typed into an entry. A number (or nothing, which gives null) goes to
    /// <see cref="ValueProvided"/>; text that is not a number is refused. Outside <see cref="MinValue"/> and
    /// <see cref="MaxValue"/> the text shows in the theme's alert colour, and with <see cref="ImposeLimits"/> it is
    /// refused as well. A new <see cref="ValueProvided"/> from the model is shown in the entry.
    /// </summary>
    public class NumberValidatorBehavior : BoundBehavior<Entry>
    {
        public static readonly BindableProperty ValueProvidedProperty = BindableProperty.Create(nameof(ValueProvided), typeof(double?), typeof(NumberValidatorBehavior), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((NumberValidatorBehavior)b).ShowValue());

        public static readonly BindableProperty MinValueProperty = BindableProperty.Create(nameof(MinValue), typeof(double?), typeof(NumberValidatorBehavior), null,
            propertyChanged: (b, o, n) => ((NumberValidatorBehavior)b).Check());

        public static readonly BindableProperty MaxValueProperty = BindableProperty.Create(nameof(MaxValue), typeof(double?), typeof(NumberValidatorBehavior), null,
            propertyChanged: (b, o, n) => ((NumberValidatorBehavior)b).Check());

        public static readonly BindableProperty ImposeLimitsProperty = BindableProperty.Create(nameof(ImposeLimits), typeof(bool), typeof(NumberValidatorBehavior), false);

        private Color? ownColour;
        /// <summary>
        /// True only while Check writes ValueProvided, so ShowValue returns at once instead of
        /// rewriting the text being typed.
        /// </summary>
        private bool typing;

        public double? ValueProvided
        {
            get => (double?)GetValue(ValueProvidedProperty);
            set => SetValue(ValueProvidedProperty, value);
        }

        public double? MinValue
        {
            get => (double?)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public double? MaxValue
        {
            get => (double?)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public bool ImposeLimits
        {
            get => (bool)GetValue(ImposeLimitsProperty);
            set => SetValue(ImposeLimitsProperty, value);
        }

        /// <summary>False while the entry holds text that was refused.</summary>
        public bool IsValid { get; private set; } = true;

        protected override void OnAttachedTo(Entry bindable)
        {
            base.OnAttachedTo(bindable);
            // Saved before Check can apply the alert colour, so the text gets this colour back
            // once it is within limits again.
            ownColour = bindable.TextColor;
            bindable.TextChanged += OnTextChanged;
            ShowValue();
        }

        protected override void OnDetachingFrom(Entry bindable)
        {
            bindable.TextChanged -= OnTextChanged;
            base.OnDetachingFrom(bindable);
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e) => Check();

        /// <summary>Takes the entry's text when it is acceptable, and colours it.</summary>
        private void Check()
        {
            if (Element == null)
                return;
            var text = Element.Text?.Trim();
            double? value = null;
            var isNumber = true;
            if (!string.IsNullOrEmpty(text))
            {
                if (TryParse(text, out var parsed))
                    value = parsed;
                else
                    isNumber = false;
            }

            // Empty text counts as within limits, and a missing limit is open. With MinValue 0 and
            // MaxValue 10, the text 12 is out of limits. Without ImposeLimits it is still taken
            // and shown in the alert colour. With ImposeLimits, IsValid turns false and
            // ValueProvided keeps its old value.
            var inLimits = value == null || (MinValue == null || value >= MinValue) && (MaxValue == null || value <= MaxValue);
            IsValid = isNumber && (inLimits || !ImposeLimits);
            Element.TextColor = isNumber && inLimits ? ownColour ?? Color.Default : Alert();
            // Refused text leaves the model untouched, and an unchanged value is not written
            // again.
            if (!IsValid || ValueProvided == value)
                return;
            typing = true;
            try
            {
                ValueProvided = value;
            }
            finally
            {
                typing = false;
            }
        }

        private void ShowValue()
        {
            if (Element == null || typing)
                return;
            var current = Element.Text?.Trim();
            // Keeps the text when it already means the model's value. With text 2.50 and
            // ValueProvided 2.5 nothing changes, so the user's formatting stays; a model value of
            // 3 replaces the text with 3.
            if (string.IsNullOrEmpty(current) ? ValueProvided == null : TryParse(current, out var shown) && shown == ValueProvided)
                return;
            Element.Text = ValueProvided?.ToString(CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// The current culture is tried first and the invariant one second, so a point is always
        /// accepted as the decimal separator. Under German, 2.5 fails the first parse, because
        /// Float allows no group separators, and gives 2.5 from the second.
        /// </summary>
        private static bool TryParse(string text, out double value) =>
            double.TryParse(text, NumberStyles.Float, CultureInfo.CurrentCulture, out value)
            || double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>
        /// Looks the colour up under the name of Theme.AlertColourPrimary in the application's
        /// resources, so a theme change shows. If there is no such entry, or it is not a Color, the
        /// default theme's value is used.
        /// </summary>
        private static Color Alert() =>
            Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(nameof(Theme.AlertColourPrimary), out var colour) && colour is Color c
                ? c : new Theme().AlertColourPrimary;
    }

    /// <summary>Binds a switch to a bool? (<see cref="SwitchValue"/>): null shows as off; toggling sets true or false.</summary>
    public class NullableSwitchBehavior : BoundBehavior<Switch>
    {
        public static readonly BindableProperty SwitchValueProperty = BindableProperty.Create(nameof(SwitchValue), typeof(bool?), typeof(NullableSwitchBehavior), null, BindingMode.TwoWay,
            propertyChanged: (b, o, n) => ((NullableSwitchBehavior)b).Show());

        public bool? SwitchValue
        {
            get => (bool?)GetValue(SwitchValueProperty);
            set => SetValue(SwitchValueProperty, value);
        }

        protected override void OnAttachedTo(Switch bindable)
        {
            base.OnAttachedTo(bindable);
            // The switch is set before the handler is attached, so its first state does not go
            // back to the model.
            Show();
            bindable.Toggled += OnToggled;
        }

        protected override void OnDetachingFrom(Switch bindable)
        {
            bindable.Toggled -= OnToggled;
            base.OnDetachingFrom(bindable);
        }

        private bool showing;

        private void OnToggled(object sender, ToggledEventArgs e)
        {
            // The Toggled event that Show itself raises is ignored. With SwitchValue null and the
            // switch on, Show turns the switch off and the model stays null instead of becoming
            // false.
            if (!showing && SwitchValue != e.Value)
                SwitchValue = e.Value;
        }

        private void Show()
        {
            if (Element == null)
                return;
            showing = true;
            try
            {
                Element.IsToggled = SwitchValue ?? false;
            }
            finally
            {
                showing = false;
            }
        }
    }
}
