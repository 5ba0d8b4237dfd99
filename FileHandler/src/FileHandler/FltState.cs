/*
 * Four state codes, 0 to 3, internal to the assembly; FLT_ST_NO is the zero default.
 */
namespace FileHandler
{
	enum FltState
	{
		FLT_ST_NO   = 0,
		FLT_ST_ACT  = 1,
		FLT_ST_HOLD = 2,
		FLT_ST_OLD  = 3,
	}
}
