namespace Geometry
{
	internal static class MessageFactory
	{
		internal static string Concat(object first, object second, object third, object fourth, int key1, int key2)
		{
			return string.Concat(first, second, third, fourth);
		}
	}
}
