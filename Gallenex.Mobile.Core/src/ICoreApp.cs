using Gallenex.Mobile.Core.Interfaces;

namespace Gallenex.Mobile.Core
{
    public interface ICoreApp
    {
        /// <summary>The model types the app's database keeps a table for.</summary>
        ITableTypeProvider TableTypeProvider { get; }
    }
}
