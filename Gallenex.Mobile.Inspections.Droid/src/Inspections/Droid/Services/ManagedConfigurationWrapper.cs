using System.Linq;
using Android.Content;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Services;
using Newtonsoft.Json;

namespace Gallenex.Mobile.Inspections.Droid.Services
{
    /// <summary>
    /// Settings an administrator pushes through Android's managed configuration: either a whole
    /// UserSettings object as JSON under one key, or settings key by key (named as UserSettings' properties).
    /// </summary>
    public class ManagedConfigurationWrapper : IManagedConfigurationWrapper
    {
        public const string SettingsJsonKey = "UserSettingsJson";

        private readonly Context context;

        public ManagedConfigurationWrapper(Context context) => this.context = context;

        private Android.OS.Bundle Restrictions =>
            ((RestrictionsManager)context.GetSystemService(Context.RestrictionsService)).ApplicationRestrictions;

        public string GetSettingsJson() => Restrictions.GetString(SettingsJsonKey);

        /// <summary>Null when no setting is configured key by key, so the stored settings apply.</summary>
        public IUserSettings GetSettingsIndividually()
        {
            var restrictions = Restrictions;
            var keys = restrictions.KeySet().Where(k => k != SettingsJsonKey).ToList();
            return keys.Count == 0
                ? null
                : JsonConvert.DeserializeObject<UserSettings>(JsonConvert.SerializeObject(keys.ToDictionary(k => k, restrictions.Get)));
        }
    }
}
