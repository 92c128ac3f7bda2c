namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Settings pushed by device management (Android managed configuration); implemented by the platform.</summary>
    public interface IManagedConfigurationWrapper
    {
        /// <summary>A whole UserSettings object as JSON, or null/blank when none is configured.</summary>
        string GetSettingsJson();

        /// <summary>The settings configured key by key, or null when managed settings are not supported.</summary>
        IUserSettings GetSettingsIndividually();
    }
}
