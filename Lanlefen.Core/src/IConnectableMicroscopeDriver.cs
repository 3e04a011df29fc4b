/*
 * Combines the microscope and connectable driver contracts and adds a string Id.
 */
namespace Lanlefen
{
    public interface IConnectableMicroscopeDriver : IMicroscopeDriver, IConnectableDriver
    {
        string Id { get; }
    }
}
