/*
 * Lists four strategies: None, SynchAndAccept, SynchAndWaitForResynch and Asynchronous.
 */
namespace Lanlefen
{
    public enum SynchStrategies
    {
        None,
        SynchAndAccept,
        SynchAndWaitForResynch,
        Asynchronous,
    }
}
