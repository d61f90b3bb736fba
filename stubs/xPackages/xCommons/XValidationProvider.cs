// Stand-in for the maker's xCommons package: parameter checks that throw ParamNotFound.
using xCommons.Extensions;
using xExceptions.Constants;

namespace xCommons.Providers
{
    public class XValidationProvider
    {
        public void NotNull(object? source)
        {
            if (source.IsNull())
            {
                XException.ParamNotFound.Throw();
            }
        }

        public void NotEmpty(string? source)
        {
            if (source.IsNullOrEmpty())
            {
                XException.ParamNotFound.Throw();
            }
        }
    }
}
