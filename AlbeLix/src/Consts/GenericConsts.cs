/*
 * Holds two constant addresses of text files named as online checks.
 */
namespace AlbeLix.Consts
{
	internal class GenericConsts
	{
		public const string ONLINE_CHECK1 = "https://www.vendor-one.example/IsOnline.txt";
		public const string ONLINE_CHECK2 = "https://www.vendor-two.example/IsOnline.txt";
	}
}
