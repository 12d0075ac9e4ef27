/*
 * A JResource built from an EWorkGroup through the base constructor, or left empty.
 */
using Newtonsoft.Json;

namespace Resources
{
    public class JWorkgroup : JResource
    {
        public JWorkgroup() 
        {
        }
        public JWorkgroup(EWorkGroup workgroup) : base(workgroup)
        {
        }
    }

}
