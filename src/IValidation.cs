/// <summary>
/// Something that checks itself through one bool-returning Validate call.
/// </summary>
public interface IValidation
{
    bool Validate();
}
