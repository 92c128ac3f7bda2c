namespace Gallenex.Mobile.Core.Messages
{
    /// <summary>Why a sign-in was refused.</summary>
    public enum LoginFailedReason
    {
        /// <summary>The server, user name or password was left empty.</summary>
        MissingDetails,

        /// <summary>No server answered at the address, or it gave no authentication settings.</summary>
        ServerNotFound,

        /// <summary>The authority refused the user name and password.</summary>
        InvalidCredentials,

        /// <summary>The server lists no mobile inspection endpoints, so this app cannot work with it.</summary>
        HardwareEndpointsNotDefined,

        /// <summary>The session ran out.</summary>
        SessionExpired,
    }

    /// <summary>A refused sign-in; also sent as the sender of a MessagingCenter message.</summary>
    public class LoginFailed
    {
        public LoginFailed(LoginFailedReason reason, string message)
        {
            Reason = reason;
            Message = message;
        }

        public LoginFailedReason Reason { get; }

        /// <summary>Details, e.g. the server's error text; may be empty.</summary>
        public string Message { get; }

        public override string ToString() => string.IsNullOrEmpty(Message) ? Reason.ToString() : $"{Reason}: {Message}";
    }
}
