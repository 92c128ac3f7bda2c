/*
 * Exposes file, repository, SQLite, settings and image services to an implementer, and only its
 * ProgressPageModel can be replaced through this interface.
 */
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.Model;
using Gallenex.Mobile.Inspections.PageModels;

namespace Gallenex.Mobile.Inspections.Interfaces
{
   public interface IUploadsChecksheets
   {
      IFile File { get; }
      IDataRepository Repository { get; }
      ISQLiteInstance SQL { get; }
      Settings CurrentSettings { get; }
      IImageManager ImageManager { get; }
      ProgressPageModel ProgressModel { get; set; }
   }
}
