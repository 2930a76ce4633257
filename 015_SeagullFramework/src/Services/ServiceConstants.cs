/*
 * Holds the default service port in a reassignable static field.
 */
namespace Seagull.Framework.Services
{
	public static class ServiceConstants
	{
        public static int DefaultServicePort = 5150;
	}
}
