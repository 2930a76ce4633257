/*
 * Declares a Ninject module whose Load registers no bindings.
 */
using Seagull.License;
using Ninject;
using Ninject.Modules;

namespace Seagull.License
{
    public class NinjectBindings : NinjectModule
    {
       

        public override void Load()
        {
           
        }
    }


    
}
