// Stand-in for the VBA runtime's Collection (a COM library that can't be had here): only the
// members the service and the DAO call, handed on to Microsoft.VisualBasic.Collection.
namespace VBA
{
    public class Collection : System.Collections.IEnumerable
    {
        private readonly Microsoft.VisualBasic.Collection itens = new Microsoft.VisualBasic.Collection();

        public int Count()
        {
            return itens.Count;
        }

        /// <summary>
        /// 1-based, as in VBA. The result is dynamic, so it converts to the caller's type as a COM
        /// Variant does.
        /// </summary>
        public dynamic Item(ref object Index)
        {
            return itens[Index];
        }

        public void Add(object Item)
        {
            itens.Add(Item);
        }

        public System.Collections.IEnumerator GetEnumerator()
        {
            return itens.GetEnumerator();
        }
    }
}
