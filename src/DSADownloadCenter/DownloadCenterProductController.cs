/*
 * Reads one product from an XML node, adding a message for each field that fails to read. Returns
 * null unless ProductId, ProductName and Model all read.
 */
#region using
using System.Collections.Generic;
using System.Xml;
using DSAUtility;
#endregion

namespace DSADownloadCenter
{
    public class DownloadCenterProductController
    {
        public DownloadCenterProduct ReadDownloadCenterProductFromXml(XmlNode productXmlNode, List<string> messageList)
        {
            var xmlController = new XmlController();
            var product = new DownloadCenterProduct();
            var downloadCenterProductValid = true;

            // A null node marks the product invalid but adds no message of its own; the
            // null-conditional lookups below then pass null to each reader.
            if (productXmlNode == null)
            {
                downloadCenterProductValid = false;
            }
            
            /* Read DownloadCenterProduct Attributes */
            if (!xmlController.ReadIntValue(productXmlNode?["ProductId"], out product.ProductId))
            {
                messageList.Add(Resources.Errors.RecordIdError);
                downloadCenterProductValid = false;
            }
            if (!xmlController.ReadStringValue(productXmlNode?["ProductName"], out product.ProductName))
            {
                messageList.Add(Resources.Errors.RecordNameError);
                downloadCenterProductValid = false;
            }

            /* Read Manifest Attributes */
            if (!xmlController.ReadStringValue(productXmlNode?["Model"], out product.Model))
            {
                messageList.Add(Resources.Errors.RecordNameError);
                downloadCenterProductValid = false;
            }

            return downloadCenterProductValid ? product : null;
        }
    }
}
