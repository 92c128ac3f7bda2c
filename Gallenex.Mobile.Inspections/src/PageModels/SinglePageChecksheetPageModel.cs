/*
 * Provides a sealed checksheet page model that adds no behaviour of its own. The constructor
 * forwards every injected service unchanged to ChecksheetPageModel, so all of its behaviour is
 * that of the base class, under a separate type name.
 */
using Gallenex.Mobile.Core.Barcodes;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Inspections.Interfaces;
using FreshMvvm;

namespace Gallenex.Mobile.Inspections.PageModels
{
    public sealed class SinglePageChecksheetPageModel : ChecksheetPageModel
    {
        public SinglePageChecksheetPageModel(
            ILoginProvider loginProvider,
            ISQLiteInstance db,
            IEventTrace trace,
            IUsageTimer usageTimer,
            IPlatform platform,
            IUserSettings userSettings,
            IServerFlags serverFlags,
            IIOC ioc,
            IConnection connectivity,
            IDataRepository repository,
            IMedia media,
            IPermissionChecker permissions,
            Model.Settings currentSettings,
            IBarcodeReader barcodeReader,
            IImageManager imageManager,
            IFile file)
        : base(loginProvider, db, trace, usageTimer, platform, userSettings, serverFlags, ioc, connectivity, repository, media, permissions, currentSettings, barcodeReader, imageManager, file)
        { }
    }
}
