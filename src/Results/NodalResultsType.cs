namespace pelrora.Results
{
    /**
     * The possible types in which nodal results from LORVILOR can be retrieved
     */
    enum NodalResultsType
    {
        /// <summary>
        /// Averaged is the zero value and hence the default.
        /// </summary>
        Averaged,     //!< Averaged nodal results
        Unaveraged,   //!< Unaveraged nodal results
        Continuous
    }
}
