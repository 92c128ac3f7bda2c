/*
 * A card control for a task, built from compiled XAML on top of BaseCard.
 */
using Gallenex.Mobile.Core.Controls;
using Gallenex.Mobile.Core.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Gallenex.Mobile.Inspections.Controls
{
    /// <summary>
    /// Видимое представление для задания
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TaskCard : BaseCard
    {
        /// <summary>
        /// Конструктор
        /// </summary>
        public TaskCard()
        {
            // Loads the compiled XAML layout; named elements from the markup stay null until this
            // runs.
            InitializeComponent();
        }
    }
}
