/*
 * Holds a product's id, name and model as read from the API.
 */
#region using
#endregion

namespace DSADownloadCenter
{
    public class DownloadCenterProduct
    {
        public string Model;
        public int? ProductId;
        public string ProductName;
    }
}
