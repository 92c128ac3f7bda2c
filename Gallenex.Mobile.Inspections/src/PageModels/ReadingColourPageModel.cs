/*
 * Chooses display colours for a reading from the alarm state of ColourItem. SetColour first looks
 * for an imported colour keyed by the state's alarm type, picking the dark or light variant by the
 * current theme and a background or text variant by the requested kind. If no imported colour
 * applies, Text and Label get the theme text colour and Normal gets GetThemeBackgroundColour,
 * which ranks the reading's state into good, alert, warning or plain foreground. The three public
 * wrappers only fix the kind passed to SetColour.
 */
namespace Gallenex.Mobile.Inspections.PageModels
{
	using System;
    using System.Diagnostics.CodeAnalysis;
    using Gallenex.Mobile.Core.Interfaces;
    using Gallenex.Mobile.Core.Model;
    using Gallenex.Mobile.Core.Services;
    using Gallenex.Mobile.Inspections.Interfaces;
    using Gallenex.Mobile.Inspections.Model;
    using FreshMvvm;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public class ReadingColourPageModel<TINIT, TRINIT> : BaseInspectionsPageModel<TINIT, TRINIT>
    {
        #region fields

        /// <summary>
        /// With a null item, SetColour finds no alarm ID, and GetThemeBackgroundColour matches no
        /// branch and returns ForegroundColour.
        /// </summary>
        private IReadingPageModel colourItem;

        #endregion

        #region Properties

         public IReadingPageModel ColourItem
        {
            get => this.colourItem;

            set
            {
                // object.Equals copes with null on either side, so clearing an already null item
                // raises no notice.
                if (object.Equals(this.colourItem, value))
                {
                    return;
                }

                this.colourItem = value;
                this.OnPropertyChanged();
            }
        }

		#endregion

		#region constructors and destructors

		/// <inheritdoc />
		public ReadingColourPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc) : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc)
		{
		}
		#endregion

		#region methods

		public override void Initialize(TINIT initData)
		{
			base.Initialize(initData);
		}

        public Color? StackLayoutSetColour()
        {
            return this.SetColour(NormalOrTextOrLabel.Normal);
        }

        public Color? GetThemeBackgroundColour()
        {
            Color? GetBackgroundColour()
            {
                // Comparing with true makes a null ReasonForLowerReadingValid count as not valid,
                // so this good case needs both a non-alarm state and a confirmed valid reason.
                if ((colourItem?.CurrentStateNotInAlarm ?? false) && this.colourItem?.ReasonForLowerReadingValid == true)
                {
                    return this.UserSettings.CurrentTheme.BackgroundGoodColour;
                }

                // An explicit false reason alerts even outside alarm, while null does not; the
                // alarm type names are matched exactly and case-sensitively against "Alarm" and
                // "Critical".
                if (this.colourItem?.ReasonForLowerReadingValid == false ||
                    ((colourItem?.CurrentStateInAlarm ?? false) && ((colourItem?.CurrentState?.State?.AlarmTypeName) == "Alarm" || (colourItem?.CurrentState?.State?.AlarmTypeName) == "Critical")))
                {
                    return this.UserSettings.CurrentTheme.BackgroundAlertColour;
                }

                // Any other alarm state, such as one whose AlarmTypeName is null or some other
                // name, falls to the warning colour.
                if (colourItem?.CurrentStateInAlarm ?? false)
                {
                    return this.UserSettings.CurrentTheme.BackgroundWarningColour;
                }

                // Here the fallback is the theme's foreground colour, not a background colour.
                return this.UserSettings.CurrentTheme.ForegroundColour;
            }

            return GetBackgroundColour();
        }

        public Color? LabelTextSetColour()
        {
            return this.SetColour(NormalOrTextOrLabel.Text);
        }

        public Color? SetColour(NormalOrTextOrLabel type)
        {
            // Either ID is enough to try the imported colours.
            if (this.colourItem?.CurrentState?.State?.AlarmType?.UniversalID != null || this.colourItem?.CurrentState?.State?.AlarmTypeId != null)
            {
                if (this.UserSettings?.CurrentTheme?.ImportedAlarmColours != null)
                {
                    // UniversalID wins when present; AlarmTypeId is cast and used only when
                    // UniversalID is null, and the same choice is repeated for every lookup below.
                    var alarm = this.UserSettings.CurrentTheme.ImportedAlarmColours.ContainsKey(this.colourItem?.CurrentState?.State?.AlarmType?.UniversalID == null ? (Guid)this.colourItem.CurrentState.State.AlarmTypeId : (Guid)this.colourItem.CurrentState.State.AlarmType.UniversalID);
                    if (alarm)
                    {
                        // Normal takes DarkColour or LightColour, while Text and Label both take
                        // DarkTextColour or LightTextColour; any theme other than OSAppTheme.Dark,
                        // including Unspecified, gets the light variant.
                        var color = type == NormalOrTextOrLabel.Normal ? (this.UserSettings.CurrentTheme.CurrentTheme == OSAppTheme.Dark ? this.UserSettings.CurrentTheme.ImportedAlarmColours[this.colourItem?.CurrentState?.State?.AlarmType?.UniversalID == null ? (Guid)this.colourItem.CurrentState.State.AlarmTypeId : (Guid)this.colourItem.CurrentState.State.AlarmType.UniversalID].DarkColour : this.UserSettings.CurrentTheme.ImportedAlarmColours[this.colourItem?.CurrentState?.State?.AlarmType?.UniversalID == null ? (Guid)this.colourItem.CurrentState.State.AlarmTypeId : (Guid)this.colourItem.CurrentState.State.AlarmType.UniversalID].LightColour) : (this.UserSettings.CurrentTheme.CurrentTheme == OSAppTheme.Dark ? this.UserSettings.CurrentTheme.ImportedAlarmColours[this.colourItem?.CurrentState?.State?.AlarmType?.UniversalID == null ? (Guid)this.colourItem.CurrentState.State.AlarmTypeId : (Guid)this.colourItem.CurrentState.State.AlarmType.UniversalID].DarkTextColour : this.UserSettings.CurrentTheme.ImportedAlarmColours[this.colourItem?.CurrentState?.State?.AlarmType?.UniversalID == null ? (Guid)this.colourItem.CurrentState.State.AlarmTypeId : (Guid)this.colourItem.CurrentState.State.AlarmType.UniversalID].LightTextColour);

                        // A matching entry with no colour set falls through to the theme colours
                        // below.
                        if (color != null)
                        {
                            // The stored value is read as a packed ARGB number by Color.FromUint.
                            return Color.FromUint((uint)color);
                        }
                    }
                }
            }

            // Text and Label are treated identically here and in the lookup above.
            if (type != NormalOrTextOrLabel.Normal)
            {
                return this.UserSettings.CurrentTheme.TextColour;
            }

            return GetThemeBackgroundColour();
        }

        public Color? LabelSetColour()
        {
            return this.SetColour(NormalOrTextOrLabel.Label);
        }

		#endregion

		#region enums

		/// <summary>
		/// The kind of colour a caller wants: Normal for a background, Text or Label for text.
		/// </summary>
		public enum NormalOrTextOrLabel
        {
            Normal,
            Text,
            Label
        }

        #endregion        
    }
}
