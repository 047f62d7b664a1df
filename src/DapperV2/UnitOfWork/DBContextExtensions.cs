namespace DapperV2.UnitOfWork
{
    /// <summary>
    /// Extensions to add unit of work to DBContext.
    /// </summary>
    public static class DBContextExtensions
    {
        /// <summary>
        /// Create a unit of work for the given context.
        /// </summary>
        /// <param name="context">Connection context.</param>
        /// <returns>New unit of work.</returns>
        public static IUnitOfWork CreateUnitOfWork(this DbContext context)
        {
            // Constructing the unit of work begins a transaction on the context straight away.
            return new UnitOfWork(context);
        }
    }
}
