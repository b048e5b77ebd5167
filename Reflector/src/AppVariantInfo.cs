/*
 * Read-only variant flags that nothing sets: IsClassHub stays false and IsDitto stays true for
 * every instance.
 */
using SquirrelsWPFObjects;
namespace Reflector
{
    public class AppVariantInfo : SquirrelsBaseClass
    {
        public bool IsClassHub
        {
            get
            {
                return this._IsClassHub;
            }
        }

        public bool IsDitto
        {
            get
            {
                return this._IsDitto;
            }
        }

        private bool _IsClassHub;

        private bool _IsDitto = true;
    }
}
