/// <summary>
/// Contract for touch handlers: a single call() with no arguments and no result.
/// </summary>
public interface BBUITouchEventI
{
	void call();
}
