/*
 * Adds CheckSheet and IndicatorDetailLayout to the core set of model types.
 */
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.Services;
using Gallenex.Mobile.Inspections.Layout;
using Gallenex.Mobile.Inspections.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Gallenex.Mobile.Inspections.Services
{
    public class TableTypeProvider : CoreTableTypeProvider, ITableTypeProvider
    {
        /// <summary>
        /// Union drops duplicates, so a type already in the base list appears only once.
        /// </summary>
        public override IEnumerable<Type> ModelTypes => base.ModelTypes.Union(new Type[]
        {
            typeof(CheckSheet),
            typeof(IndicatorDetailLayout)
        });
    }
}
