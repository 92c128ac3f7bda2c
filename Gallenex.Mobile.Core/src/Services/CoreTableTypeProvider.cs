using System;
using System.Collections.Generic;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Model.Portable;

namespace Gallenex.Mobile.Core.Services
{
    /// <summary>
    /// The core's tables. The database also makes a table for every type these reach through their relationships,
    /// and for any other type the first time it is used, so an app lists only its root types.
    /// </summary>
    public class CoreTableTypeProvider : ITableTypeProvider
    {
        public virtual IEnumerable<Type> ModelTypes => new[]
        {
            typeof(ServerFlags),
            typeof(UserSettings),
            typeof(TimeCounter),
            typeof(MobilePC),
            typeof(Site),
            typeof(Employee),
            typeof(MaintenanceGroup),
            typeof(AlarmType),
            typeof(UploadTransaction),
        };
    }
}
