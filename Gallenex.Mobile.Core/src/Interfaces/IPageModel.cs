using System;
using System.Threading.Tasks;

namespace Gallenex.Mobile.Core.Interfaces
{
    /// <summary>What pages and other page models reach on a core page model.</summary>
    public interface IPageModel
    {
        /// <summary>Runs the model's appearing logic (also re-run by pages when the app resumes).</summary>
        Task ViewIsAppearingAsync();

        /// <summary>The page model last pushed on behalf of this one, so errors found here can be shown there.</summary>
        IPageModel ChildPageModel { get; set; }

        /// <summary>The error shown in the banner of the model's page; null hides it.</summary>
        string ErrorMessage { get; set; }
    }

    /// <summary>A page model whose page is a flyout page that builds its detail area from the model.</summary>
    public interface IFlyoutPageModel
    {
        /// <summary>The page model shown in the detail area.</summary>
        Type DetailPageModelType { get; }

        /// <summary>The init data of the detail page model.</summary>
        object DetailPageInitData { get; }

        /// <summary>Set by the page; the model calls it once its view has appeared.</summary>
        Action ViewAppearingCompleteCallback { get; set; }
    }
}
