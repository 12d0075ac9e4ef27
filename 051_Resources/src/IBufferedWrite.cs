using System.Collections.Generic;

namespace Resources
{
    public interface IBufferedWrite
    {
        // iServerSubscription calls WriteItemsBuffered to create for a condition, attribute or standard item the update rate is not 0(0 = Synchronous) 
        // thread if multiple writes are being made in a serial thread situation.The server subscription will insert the respective ItemsIdentifiers that 
        // qualify for buffered writes, iSubscriptionSettings.QualifiedForBuffered(...) after call ws=AddItems(bufferedwrites);
        bool WriteItemsBuffered(List<EItem> Items);
    }
}
