// Stand-in for GoKit's LoopType (GoKit tween library): how a repeated tween runs again.
/// <summary>
/// RestartFromBeginning jumps back to the start each iteration; PingPong runs every second
/// iteration backwards.
/// </summary>
public enum LoopType
{
	RestartFromBeginning,
	PingPong
}
