using System;
using System.Threading.Tasks;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Messages;

namespace Gallenex.Mobile.Core.Services
{
    public class LoginProvider : ILoginProvider
    {
        public LoginProvider(ICoreDataRepository repository, ISecure secure, IEventTrace trace)
        {
        }

        public bool NeedToRefresh { get; set; }

        public Task<LoginFailed> LoginAsync(string serverAddress, string userName, string password) => throw new NotImplementedException();

        public Task<LoginInfo> GetAndValidateLoginInfo() => throw new NotImplementedException();

        public Task SetLoginInfo(LoginInfo loginInfo) => throw new NotImplementedException();

        public Task LogoutAsync() => throw new NotImplementedException();
    }
}
