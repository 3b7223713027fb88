/// <summary>
/// Handler that ignores its arguments and always returns HandlerResult.Default.
/// </summary>
public class DefaultResponse
{
	public DefaultResponse()
	{
	}

	public static HandlerResult Get(object sender, string name, string value, string data)
	{
		return HandlerResult.Default;
	}
}
