/*
 * Empty base class that gives models BindableObject's property-change notification.
 */
using Xamarin.Forms;

namespace Lannetra.Core.Models.Base
{
    public class BaseModel : BindableObject
    {
    }
}
