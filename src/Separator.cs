using System;

/// <summary>
/// Inspector decoration: draws a titled separator line above a serialized field, with an optional
/// space in pixels before it. It changes nothing at run time.
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = true)]
public class Separator : Attribute
{
	public readonly string title;
	public readonly int spacing;

	public Separator(string _title, int _spacing = 0)
	{
		title = _title;
		spacing = _spacing;
	}
}
