/*
 * Entry subclass with no members; it behaves exactly like a plain Entry.
 */
using Xamarin.Forms;

namespace Lannetra.UI.Customs
{
    public class EntryNegative : Entry
    {
        public EntryNegative()
        {
        }
    }
}
