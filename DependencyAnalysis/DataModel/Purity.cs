namespace DependencyAnalysis.DataModel
{
    /// <summary>
    /// This enum describes the purity of a method within the dependency model. Pure is no bit at
    /// all; each way of being impure is a bit of its own, so they combine.
    /// </summary>
    [System.Flags]
    public enum Purity
    {
        /// <summary>
        /// The staus of the purity could not be evaluated, as there is no member body present or
        /// other dependencies could not be resolved
        /// </summary>
        Unknown = 1,

        /// <summary>
        /// The method is in a /may read state/; this is the case if only assignments, invocations and Reads
        /// of fields are present, that may potentially be unpure
        /// </summary>
        StateRelevant = 2,

        /// <summary>
        /// The method is "pure" in the terms of Eric Bodden, that is if it does not mutate the
        /// globale state. It implies that there not such operations within the implementation
        /// that would /drop the flag/ (See below Unpure)
        /// </summary>
        Pure = 0,

        /// <summary>
        /// The method is in an unpure state. That is it performs impure operations. Note that
        /// there may be multiple unpure operations within the implementation
        /// </summary>
        Unpure = 4,

        /// <summary>
        /// The method call some unpure method and thus should itself be unpure but may not because of the simple composition
        /// scheme current implmented. This is just for extensability - note that this value has to be updated by hand 
        /// instead of being replaced because of the implementaton details.
        /// </summary>
        CallsUnpure = 8,

        /// <summary>
        /// The method writes a field of its own instance.
        /// </summary>
        ModifySelf = 16,

        /// <summary>
        /// The method writes into a parameter (out, ref, or the state of an argument).
        /// </summary>
        ModifyParameter = 32,

        /// <summary>
        /// The method writes static, shared state.
        /// </summary>
        ModifyCommon = 64,

        /// <summary>
        /// The method calls a method that modifies its instance.
        /// </summary>
        CallModifySelf = 128,

        /// <summary>
        /// The method calls a method that modifies shared state.
        /// </summary>
        CallModifyCommon = 256
    }
}
