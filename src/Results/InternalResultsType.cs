using System.Linq;

namespace pelrora.Results
{
    /**
     * The possible types in which internal results from LORVILOR can be retrieved
     */
    enum InternalResultsType
    {
        /// <summary>
        /// Internal is the zero value and hence the default.
        /// </summary>
        Internal, //!< Internal results
        Gauss     //!< Internal results at all Gauss points
    }
}
