/*
 * Builds one scriptable exchange data object and adds it to the given storage. The "WPE" script
 * event is set on the object first, but only when scriptEvent is non-empty. The static helpers
 * take plain object arguments and cast them to the storage library's interfaces.
 */
using System.Runtime.CompilerServices;
using CarExchangeStorageLib;
namespace ExchangeScripting
{
    internal class ExchangeScriptWriter
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool StoreScriptExchange(IExchangeStorage storage, string scriptEvent)
        {
            CarExchangeStorageLib.CoScriptableExchangeData exchangeData = new CarExchangeStorageLib.CoScriptableExchangeDataClass();
            // A null or empty scriptEvent skips only the event, so the item is still added without
            // a "WPE" event.
            if (!IsEmptyText(scriptEvent))
            {
                SetScriptEvent(exchangeData, "WPE", scriptEvent);
            }
            AddExchangeItem(storage, exchangeData);
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool IsEmptyText(object text)
        {
            // Null casts to null and counts as empty, while a non-string argument makes the cast
            // throw.
            return string.IsNullOrEmpty((string)text);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void SetScriptEvent(object exchangeData, object eventName, object eventValue)
        {
            ((CarExchangeStorageLib.IScriptableExchangeData)exchangeData).SetScriptEventByName((string)eventName, (string)eventValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void AddExchangeItem(object storage, object exchangeData)
        {
            ((CarExchangeStorageLib.IExchangeStorage)storage).AddItem((CarExchangeStorageLib.IExchangeData)exchangeData);
        }
    }
}
