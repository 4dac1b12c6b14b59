// Stand-in for DeltaDNA.Transaction (DeltaDNA analytics SDK): a "transaction" event with what was received and spent.
namespace DeltaDNA
{
    public class Transaction : GameEvent<Transaction>
    {
        public Transaction(string name, string type, Product productsReceived, Product productsSpent) : base("transaction")
        {
            AddParam("transactionName", name);
            AddParam("transactionType", type);
            AddParam("productsReceived", productsReceived);
            AddParam("productsSpent", productsSpent);
        }
    }
}
