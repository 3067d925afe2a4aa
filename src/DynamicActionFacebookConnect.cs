/// <summary>
/// Offers a Facebook login only while no Facebook id is stored and the player's age is above zero.
/// </summary>
public class DynamicActionFacebookConnect : DynamicAction
{
	public override void execute()
	{
		FBFunctions.instance.login();
	}
	
	public override bool isValid
	{
		get
		{
			return 
				PlayerData.fbId == string.Empty 
				&& PlayerData.playerAge > 0;
		}
	}
}
