/*
 * Lists FixedValleVik records that match SearchText and deletes single records, both through
 * IFixedValleVikRepository. Search replaces the whole FixedVTags list with a new one, so bindings
 * see a single change.
 */
using TellaVio.Client.Interface;
using TellaVio.Entities;
using TellaVio.Handheld.Libs;
using TellaVio.Handheld.Libs.Messages;
using TellaVio.Handheld.Services;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace TellaVio.Handheld.ViewModels
{
    public class FixedVTagsViewModel : BaseViewModel
    {
        private readonly IFixedValleVikRepository fixedValleVikRepository;

        private List<FixedValleVik> fixedVTags = new List<FixedValleVik>();
        private string searchText = string.Empty;

        public FixedVTagsViewModel(IFixedValleVikRepository fixedValleVikRepository, ISystemSound systemSound)
        {
            this.fixedValleVikRepository = fixedValleVikRepository;
            SystemSound = systemSound;
        }

        public List<FixedValleVik> FixedVTags
        {
            get { return fixedVTags; }
            set { SetProperty(ref fixedVTags, value); }
        }

        public string SearchText
        {
            get { return searchText; }
            set { SetProperty(ref searchText, value); }
        }

        public ISystemSound SystemSound { get; }

        public async Task Delete(FixedValleVik fixedValleVik)
        {
            try
            {
                // ID.Value throws for a record with no ID; that ends in HandleException, so
                // nothing is deleted and nothing propagates. FixedVTags is not touched here, so a
                // caller must Search again to see the removal.
                await fixedValleVikRepository.Delete(new[] { fixedValleVik.ID.Value }, Settings.TokenUsername);
            }
            catch (System.Exception e)
            {
                HandleException("Got delete error", e);
            }
        }

        public virtual async Task Search()
        {
            // IsBusy is cleared in finally, so a failed search does not leave the page busy.
            // Errors go out as a NotifyMessage, and FixedVTags keeps its previous contents.
            IsBusy = true;
            try
            {
                FixedVTags = await fixedValleVikRepository.GetAll(SearchText, null, null);
            }
            catch (System.Exception e)
            {
                PubSub.Hub.Default.Publish(new NotifyMessage($"Got searc error:{e.Message}", false));
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
