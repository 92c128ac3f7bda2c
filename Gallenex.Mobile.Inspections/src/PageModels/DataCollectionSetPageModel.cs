using System;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Model;
using Gallenex.Mobile.Core.PageModels;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.Pages;
using FreshMvvm;
using Xamarin.Forms;

namespace Gallenex.Mobile.Inspections.PageModels
{
    /// <summary>
    /// Simple page model for a <see cref="DataCollectionSet"/>
    /// </summary>
    public partial class DataCollectionSetPageModel : ListItemPageModel<DataCollectionSet>
    {

        /// <summary>
        /// Gets or sets whether the activity is in the process of downloading
        /// </summary>
        public bool Downloading
        {
            // Apart from the colour criteria, border colour and heart icon, each property reads
            // and writes straight through to Item, so the page model holds none of that state
            // itself.
            get { return Item.Downloading; }
            set { Item.Downloading = value; }
        }

        /// <summary>
        /// Gets or sets the type of data collection set
        /// </summary>
        public DataCollectionSetBase.SourceDataCollectionDocument? SourceDocumentType
        {
            get { return Item.SourceDocumentType; }
            set { Item.SourceDocumentType = value; }
        }

        /// <summary>
        /// Gets or sets the title of this checksheet
        /// </summary>
        public string DocumentTitle
        {
            get { return Item.Title; }
            set { Item.Title = value; }
        }

        /// <summary>
        /// Gets or sets the percent completed of this checksheet
        /// </summary>
        public int? DocumentPercentComplete
        {
            get { return Item.PercentComplete; }
            set { Item.PercentComplete = value; }
        }

        /// <summary>
        /// Gets or sets the checksheet number
        /// </summary>
        public string ChecksheetNumber
        {
            get { return Item.ChecksheetNumber; }
            set { Item.ChecksheetNumber = value; }
        }

        /// <summary>
        /// Gets or sets the checksheet number
        /// </summary>
        public string KeyNumber
        {
            // KeyNumber shares its value with ChecksheetNumber, so setting either changes both.
            get { return Item.ChecksheetNumber; }
            set { Item.ChecksheetNumber = value; }
        }

        /// <summary>
        /// The inspection date
        /// </summary>
        public DateTime? ActivityDate
        {
            get { return Item.ActivityDate; }
            set { Item.ActivityDate = value; }
        }

        /// <summary>
        /// The activity code
        /// </summary>
        public string ActivityCode
        {
            get { return Item.ActivityCode; }
            set { Item.ActivityCode = value; }
        }

        /// <summary>
        /// The number and title of the assigned asset
        /// </summary>
        public string AssetNumberAndTitle
        {
            // This is null when no asset is assigned. It has no setter, so the asset cannot be
            // changed here.
            get { return Item.AssignedAsset?.NumberAndTitle; }
        }

        /// <summary>
        /// The date the assigned standard task was last done
        /// </summary>
        public DateTime? AssetStandardTaskLastCompleted
        {
            get { return Item.AssignedStandardTask?.LastDoneOn; }
            // The getter gives null when there is no standard task, but the setter needs
            // AssignedStandardTask to be set first.
            set { Item.AssignedStandardTask.LastDoneOn = value; }
        }

        /// <summary>
        /// The date the assigned standard task was last done
        /// </summary>
        public DateTime? StandardTaskLastCompleted
        {
            // This shares its value with AssetStandardTaskLastCompleted and has the same
            // precondition on setting.
            get { return Item.AssignedStandardTask?.LastDoneOn; }
            set { Item.AssignedStandardTask.LastDoneOn = value; }
        }

        /// <summary>
        /// Gets or sets data that is used to dynamically modify the border color
        /// </summary>
        public Color BorderColour
        {
            get;
            set;
        }
    }
}
