namespace Gallenex.Mobile.Core.Model
{
    /// <summary>The init data of a pushed page model: the data itself and the page model that pushed it.</summary>
    public class BasePageModelData<T> : IBasePageModelData
    {
        public BasePageModelData(T data, object caller)
        {
            Data = data;
            Caller = caller;
        }

        public T Data { get; }

        /// <summary>The page model that pushed, or null.</summary>
        public object Caller { get; }

        /// <summary>True when the page was pushed as a modal page.</summary>
        public bool Modal { get; internal set; }

        object IBasePageModelData.Data => Data;
    }

    /// <summary>The untyped view of <see cref="BasePageModelData{T}"/>, for unwrapping it.</summary>
    public interface IBasePageModelData
    {
        object Data { get; }

        object Caller { get; }

        bool Modal { get; }
    }
}
