/*
 * Serializable enums for item kinds, operation and build modes, and test results.
 */
using System;

namespace Samsung
{
    [Serializable]
    public enum ItemType
    {
        item,
        subscription,
        all
    }

    [Serializable]
    public enum OperationMode
    {
        /// <summary>
        /// Listed first, so it has value 0 and is what an unset OperationMode field holds.
        /// </summary>
        OPERATION_MODE_TEST_FAILURE,
        OPERATION_MODE_PRODUCTION,
        OPERATION_MODE_TEST
    }

    [Serializable]
    public enum BuildMode
    {
        Development,
        Production
    }

    [Serializable]
    public enum TestResult
    {
        Success,
        Failure
    }

}
