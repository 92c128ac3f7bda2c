namespace Gallenex.Mobile.Core.Interfaces
{
    public interface IConnection
    {
        /// <summary>True when the device reaches the internet and connectivity is allowed.</summary>
        bool IsConnected { get; }

        /// <summary>False while the user works offline (<see cref="IUserSettings.DisableConnection"/>).</summary>
        bool AllowConnectivity { get; set; }
    }
}
