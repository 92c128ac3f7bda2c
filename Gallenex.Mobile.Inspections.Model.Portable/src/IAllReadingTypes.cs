namespace Gallenex.Mobile.Inspections.Model
{
    /// <summary>
    /// What every kind of reading offers the reading carousel: whether it is the selected one.
    /// </summary>
    public interface IAllReadingTypes
    {
        bool IsSelected { get; set; }
    }
}
