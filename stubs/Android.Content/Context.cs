// Stand-in for Mono.Android's Android.Content.Context (the Android workload is not on this machine):
// the host's context object that AppModule hands to what asks for one. It holds nothing.
namespace Android.Content
{
    public class Context
    {
    }
}
