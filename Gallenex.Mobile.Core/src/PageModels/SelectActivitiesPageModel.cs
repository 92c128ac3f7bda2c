using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using FreshMvvm;
using Gallenex.Mobile.Core.Collections;
using Gallenex.Mobile.Core.Interfaces;
using Gallenex.Mobile.Core.Model;
using Xamarin.Forms;

namespace Gallenex.Mobile.Core.PageModels
{
    /// <summary>
    /// A modal list of items with a switch each, shown with the row template <typeparamref name="TTemplate"/>.
    /// OK runs <see cref="OnOk"/> while busy; when it succeeds the page pops and hands <see cref="UploadMessage"/>
    /// to the caller. Cancel pops.
    /// </summary>
    public class SelectActivitiesPageModel<TItem, TTemplate> : BasePageModel<SelectActivitiesInformation<TItem>, object>
        where TTemplate : DataTemplate, new()
    {
        private string uploadMessage;

        public SelectActivitiesPageModel(ILoginProvider loginProvider, ISQLiteInstance db, IEventTrace trace, IUsageTimer usageTimer, IPlatform platform, IUserSettings userSettings, IIOC ioc, IConnection connectivity = null)
            : base(loginProvider, db, trace, usageTimer, platform, userSettings, ioc, connectivity)
        {
            OkCommand = AddCommand(Ok, nameof(OkCommand), () => IsReady);
            CancelCommand = AddCommand(() => PopPageModel(true), nameof(CancelCommand), () => IsReady);
            PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(IsBusy))
                    Commands.ToList().ForEach(c => c.ChangeCanExecute());
            };
        }

        /// <summary>The rows: each item with its switch.</summary>
        public ObservableRangeCollection<SelectableItem<TItem>> ItemsToSelect { get; } = new ObservableRangeCollection<SelectableItem<TItem>>();

        /// <summary>The template each row is shown with.</summary>
        public DataTemplate ItemTemplate { get; } = new TTemplate();

        public MobilePC CurrentMobileComputer { get; set; }

        /// <summary>What the caller gets back when OK succeeds.</summary>
        public string UploadMessage
        {
            get => uploadMessage;
            set
            {
                uploadMessage = value;
                OnPropertyChanged();
            }
        }

        public IAsyncCommand OkCommand { get; }

        public IAsyncCommand CancelCommand { get; }

        public override void Initialize(SelectActivitiesInformation<TItem> initData)
        {
            CurrentMobileComputer = initData?.MobilePC;
            ItemsToSelect.ReplaceAll((initData?.Items ?? Enumerable.Empty<TItem>()).Select(i => new SelectableItem<TItem>(i, this)));
        }

        /// <summary>Acts on the selected items; true when the page is done.</summary>
        protected virtual Task<bool> OnOk() => Task.FromResult(true);

        private async Task Ok()
        {
            var done = false;
            await WrapInIsBusy(async () => done = await OnOk());
            if (done)
                await PopPageModel(UploadMessage ?? string.Empty, true);
        }
    }

    /// <summary>What the select page lists, and for which mobile PC.</summary>
    public class SelectActivitiesInformation<T>
    {
        public SelectActivitiesInformation(IEnumerable<T> items, MobilePC mobilePC)
        {
            Items = items?.ToList() ?? new List<T>();
            MobilePC = mobilePC;
        }

        public IList<T> Items { get; }

        public MobilePC MobilePC { get; }
    }

    /// <summary>A row of the select page: the item, its switch, and the page model (for its busy state).</summary>
    public class SelectableItem<T> : INotifyPropertyChanged
    {
        private bool selected;

        public event PropertyChangedEventHandler PropertyChanged;

        public SelectableItem(T item, FreshBasePageModel pageModel)
        {
            Item = item;
            PageModel = pageModel;
        }

        public T Item { get; }

        public bool Selected
        {
            get => selected;
            set
            {
                if (selected == value)
                    return;
                selected = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Selected)));
            }
        }

        public FreshBasePageModel PageModel { get; }
    }
}
