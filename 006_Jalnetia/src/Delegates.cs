using System;

namespace Jalnetia
{
    /// <summary>
    /// Delegate with Void arguments and Void return.
    /// </summary>
    public delegate void VoidArg0Delegate();

    /// <summary>
    /// Delegate with one argument and Void return.
    /// </summary>
    /// <typeparam name="A1">First argument type</typeparam>
    public delegate void VoidArg1Delegate<A1>(A1 a1);

    /// <summary>
    /// Delegate with 2 arguments and Void return.
    /// </summary>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    public delegate void VoidArg2Delegate<A1, A2>(A1 a1, A2 a2);

    /// <summary>
    /// Delegate with 3 arguments and Void return.
    /// </summary>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    /// <typeparam name="A3">Third argument type</typeparam>
    public delegate void VoidArg3Delegate<A1, A2, A3>(A1 a1, A2 a2, A3 a3);

    /// <summary>
    /// Delegate with 4 arguments and Void return.
    /// </summary>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    /// <typeparam name="A3">Third argument type</typeparam>
    /// <typeparam name="A4">Fourth argument type</typeparam>
    public delegate void VoidArg4Delegate<A1, A2, A3, A4>(A1 a1, A2 a2, A3 a3, A4 a4);

    /// <summary>
    /// Delegate with 5 arguments and Void return.
    /// </summary>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    /// <typeparam name="A3">Third argument type</typeparam>
    /// <typeparam name="A4">Fourth argument type</typeparam>
    /// <typeparam name="A5">Fifth argument type</typeparam>
    public delegate void VoidArg5Delegate<A1, A2, A3, A4, A5>(A1 a1, A2 a2, A3 a3, A4 a4, A5 a5);

    /// <summary>
    /// Delegate with 6 arguments and Void return.
    /// </summary>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    /// <typeparam name="A3">Third argument type</typeparam>
    /// <typeparam name="A4">Fourth argument type</typeparam>
    /// <typeparam name="A5">Fifth argument type</typeparam>
    /// <typeparam name="A6">Sixth argument type</typeparam>
    public delegate void VoidArg6Delegate<A1, A2, A3, A4, A5, A6>(A1 a1, A2 a2, A3 a3, A4 a4, A5 a5, A6 a6);

    /// <summary>
    /// Delegate with Void arguments and R return.
    /// </summary>
    /// <typeparam name="R">Return type</typeparam>
    public delegate R Arg0Delegate<R>();

    /// <summary>
    /// Delegate with one argument and R return.
    /// </summary>
    /// <typeparam name="R">Return type</typeparam>
    /// <typeparam name="A1">First argument type</typeparam>
    public delegate R Arg1Delegate<R, A1>(A1 a1);

    /// <summary>
    /// Delegate with 2 arguments and R return.
    /// </summary>
    /// <typeparam name="R">Return type</typeparam>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    public delegate R Arg2Delegate<R, A1, A2>(A1 a1, A2 a2);

    /// <summary>
    /// Delegate with 3 arguments and R return.
    /// </summary>
    /// <typeparam name="R">Return type</typeparam>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    /// <typeparam name="A3">Third argument type</typeparam>
    public delegate R Arg3Delegate<R, A1, A2, A3>(A1 a1, A2 a2, A3 a3);

    /// <summary>
    /// Delegate with 4 arguments and R return.
    /// </summary>
    /// <typeparam name="R">Return type</typeparam>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    /// <typeparam name="A3">Third argument type</typeparam>
    /// <typeparam name="A4">Fourth argument type</typeparam>
    public delegate R Arg4Delegate<R, A1, A2, A3, A4>(A1 a1, A2 a2, A3 a3, A4 a4);

    /// <summary>
    /// Delegate with 5 arguments and R return.
    /// </summary>
    /// <typeparam name="R">Return type</typeparam>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    /// <typeparam name="A3">Third argument type</typeparam>
    /// <typeparam name="A4">Fourth argument type</typeparam>
    /// <typeparam name="A5">Fifth argument type</typeparam>
    public delegate R Arg5Delegate<R, A1, A2, A3, A4, A5>(A1 a1, A2 a2, A3 a3, A4 a4, A5 a5);

    /// <summary>
    /// Delegate with 6 arguments and R return.
    /// </summary>
    /// <typeparam name="R">Return type</typeparam>
    /// <typeparam name="A1">First argument type</typeparam>
    /// <typeparam name="A2">Second argument type</typeparam>
    /// <typeparam name="A3">Third argument type</typeparam>
    /// <typeparam name="A4">Fourth argument type</typeparam>
    /// <typeparam name="A5">Fifth argument type</typeparam>
    /// <typeparam name="A6">Sixth argument type</typeparam>
    public delegate R Arg6Delegate<R, A1, A2, A3, A4, A5, A6>(A1 a1, A2 a2, A3 a3, A4 a4, A5 a5, A6 a6);
}
