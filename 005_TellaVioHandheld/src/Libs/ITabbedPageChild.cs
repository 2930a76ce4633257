/*
 * Contract for tab children: async activate and deactivate hooks plus two state flags.
 */
using System.Threading.Tasks;

namespace TellaVio.Handheld.Libs
{
    public interface ITabbedPageChild
    {
        Task Activate();

        Task Deactivate();

        bool IsTabActive { get; set; }

        bool IsActivated { get; set; }
    }
}
