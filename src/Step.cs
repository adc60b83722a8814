/// <summary>
/// One step of an Experience. Callers compare GetType() with each step class's TYPE.
/// </summary>
public interface Step
{
    string GetType();
}
