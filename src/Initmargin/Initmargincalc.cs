/*
 * Parameterless constructor for the partial disposable margin-calculation class.
 */
using BLL;

namespace Initmargin
{
    public partial class Initmargincalc : BllDisposable
    {

        public Initmargincalc()
        {
        }
    }
}
