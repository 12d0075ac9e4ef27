using System.Web.Http.Controllers;
using System.Web.Http.ModelBinding;

namespace OPC_Expert_Rest_API_Plugin_Server.Web_Utilities
{
    /// <summary>
    /// Binds an object parameter to the text the request gives for it (query string or route value).
    /// </summary>
    public class MyValueStringModelBinder : IModelBinder
    {
        public bool BindModel(HttpActionContext actionContext, ModelBindingContext bindingContext)
        {
            var value = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            if (value == null)
                return false;
            bindingContext.Model = value.AttemptedValue;
            return true;
        }
    }
}
