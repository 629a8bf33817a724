/*
 * Keeps one multicast delegate so components can register and remove callbacks, and
 * TriggerChildFunction invokes every registered callback with the given object.
 */
namespace CalbeNex.ControlsLite;

public class ZennemexValidationTriggerService
{
    Action<object> childFunction;

    public void RegisterChildFunction(Action<object> function)
    {
        childFunction += function;
    }

    public void DeRegisterChildFunction(Action<object> function)
    {
        childFunction -= function;
    }

    public void TriggerChildFunction(object obj)
    {
        childFunction?.Invoke(obj);
    }
}
