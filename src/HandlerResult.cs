public enum HandlerResult
{
	Default
}
