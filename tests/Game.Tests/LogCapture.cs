/// <summary>
/// The console output (the game's log) while it lives.
/// </summary>
internal sealed class LogCapture : System.IDisposable
{
	private readonly System.IO.TextWriter previous = System.Console.Out;
	private readonly System.IO.StringWriter writer = new System.IO.StringWriter();

	public LogCapture()
	{
		System.Console.SetOut(writer);
	}

	public string Text
	{
		get { return writer.ToString(); }
	}

	public void Dispose()
	{
		System.Console.SetOut(previous);
	}
}
