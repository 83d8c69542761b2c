using System.Collections;
using System.Windows.Forms;
using Common.com485;

namespace Common.view
{
    /// <summary>
    /// Shows the details of a field marked DETAILED_POPUP when its box is double-clicked. The
    /// program that hosts FieldsTab hands one in.
    /// </summary>
    public interface DetailPopupHandler
    {
        void handleDetailEvent(TextBox textBox, MetaField field, bool isUV, Hashtable modelMetadata);
    }
}
