// Stand-in for Unity IAP's MiniJSON (UnityEngine.Purchasing.MiniJSON): the game only imports the namespace, so it holds one placeholder type.
namespace UnityEngine.Purchasing.MiniJSON { public sealed class PurchasingMiniJSONImportPlaceholder { } }
