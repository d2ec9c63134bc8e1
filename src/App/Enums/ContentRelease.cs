/// <summary>
/// Content episodes, numbered from zero in declared order.
/// </summary>
public enum ContentRelease
{
	Episode1,
	Episode2, 
	Episode3
};
