/*
 * Signature of the handler registered through SimNetDllImport.SetEventFromNetCallback; event data
 * arrives by reference.
 */
namespace Welmelio.SimNet
{   
    public delegate void EventFromNetCallback(ref NetEventData eventInfo);
}
