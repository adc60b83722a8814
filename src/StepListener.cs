/// <summary>
/// Receives what a step script records and learns when its step is done.
/// </summary>
public interface StepListener
{
    void RecordValue(string key, string value);

    void OnStepComplete();
}
