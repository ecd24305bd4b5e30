/*
 * Offers a static Initialize method whose empty body makes calling it do nothing.
 */
using Dramelia;
using Dramelia.StPL;

using System.Security.Cryptography;

namespace Dramelia
{
	public class Crypto
	{
		public static void Initialize()
		{
		}
	}
}
