// Stand-in for DeltaDNA.Product (DeltaDNA analytics SDK): the items, virtual currencies and real currency of a transaction side.
using System.Collections.Generic;

namespace DeltaDNA
{
    public class Product : Params
    {
        private readonly List<Params> items = new List<Params>();
        private readonly List<Params> virtualCurrencies = new List<Params>();

        public Product AddItem(string name, string type, int amount)
        {
            items.Add(new Params().AddParam("itemName", name).AddParam("itemType", type).AddParam("itemAmount", amount));
            AddParam("items", items);
            return this;
        }

        public Product AddVirtualCurrency(string name, string type, int amount)
        {
            virtualCurrencies.Add(new Params().AddParam("virtualCurrencyName", name).AddParam("virtualCurrencyType", type).AddParam("virtualCurrencyAmount", amount));
            AddParam("virtualCurrencies", virtualCurrencies);
            return this;
        }

        public Product SetRealCurrency(string type, int amount)
        {
            AddParam("realCurrency", new Params().AddParam("realCurrencyType", type).AddParam("realCurrencyAmount", amount));
            return this;
        }
    }
}
