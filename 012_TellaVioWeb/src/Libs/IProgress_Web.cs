/*
 * Meets the IProgress contract with no visible effect: Show, Hide and Dispose do nothing,
 * IsShowing is always false, and Title and PercentComplete only hold values.
 */
using TellaVio.HandheldRepository.Libs;
using System;

namespace TellaVio.Web.Libs
{
    public class IProgress_Web : IProgress, IDisposable
    {
        public String Title { get; set; }

        public int PercentComplete { get; set; }

        public bool IsShowing => false;

        public void Dispose()
        {

        }

        public void Hide()
        {

        }

        public void Show()
        {

        }
    }
}
