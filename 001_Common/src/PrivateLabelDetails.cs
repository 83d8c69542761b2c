using System.Windows.Forms;

namespace Common
{
    /// <summary>
    /// The name the program is shown under, taken from its assembly attributes.
    /// </summary>
    public class PrivateLabelDetails
    {
        private static readonly PrivateLabelDetails details = new PrivateLabelDetails();

        private PrivateLabelDetails()
        {
        }

        public static PrivateLabelDetails instance()
        {
            return details;
        }

        /// <summary>
        /// The product attribute of the program that is running (its assembly name if it sets none).
        /// </summary>
        public string getProductName()
        {
            return Application.ProductName;
        }
    }
}
