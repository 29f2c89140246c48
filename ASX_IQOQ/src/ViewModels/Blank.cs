/*
 * Concrete view model that adds nothing to the shared base.
 */
using ASX_IQOQ.Models;

namespace ASX_IQOQ.ViewModels
{
    public  class Blank : ASXViewModel
    {
        public Blank(COMS coms): base(coms)
        {
            
        }
    }
}
