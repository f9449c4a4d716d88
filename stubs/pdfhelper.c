/*
 * Stand-in for the engine's PDF helper libraries, built once under each name that the wrapper
 * loads in a 64-bit process. It holds nothing: the engine stand-in renders PDF pages itself.
 */
