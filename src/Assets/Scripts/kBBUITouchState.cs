/// <summary>
/// Two states: waiting, which is 0 and the default, and trackingTouch, which is 1.
/// </summary>
public enum kBBUITouchState
{
	waiting,
	trackingTouch
}
