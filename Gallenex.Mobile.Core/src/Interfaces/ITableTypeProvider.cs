using System;
using System.Collections.Generic;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>Lists the model types the database keeps a table for.</summary>
    public interface ITableTypeProvider
    {
        IEnumerable<Type> ModelTypes { get; }
    }
}
