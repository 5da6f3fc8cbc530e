/*
 * Empty class with only a parameterless constructor; it holds no data.
 */
using Microsoft.MediaCenter.UI;
namespace AVideoBrowser
{
    public class ListItem
    {
        public ListItem()
        {
        }
    }
}
