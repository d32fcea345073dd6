/// <summary>
/// Plain fields, copied unchanged by save and load.
/// </summary>
public class UserNewsData
{
	//ID последней новости, которую посмотрел пользователь
	public int lastNewsId;
	//время, когда пользователь посмотрел те новости
	public int lastseenTime;

	public NewsSaveData CreateSave() => new NewsSaveData
	{
		lastNewsId = lastNewsId,
		lastseenTime = lastseenTime
	};

	public void LoadFromSave(NewsSaveData save)
	{
		lastNewsId = save.lastNewsId;
		lastseenTime = save.lastseenTime;
	}
}
