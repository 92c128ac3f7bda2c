/*
 * A plain mutable pair of a connection type name and a URL, with no serialization attributes and
 * no validation; both values stay null after the parameterless constructor.
 */
namespace Gallenex.Mobile.Core.Model
{
   public sealed class SupportedConnection
   {
      #region Constructors

      public SupportedConnection()
      {
      }

      public SupportedConnection(string connectionType, string url)
      {
         ConnectionType = connectionType;
         Url = url;
      }

      #endregion

      #region Public Properties

      public string ConnectionType { get; set; }
      public string Url { get; set; }

      #endregion
   }
}
