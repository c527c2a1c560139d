/// <summary>
/// A pet's record under pet/publishedPet/&lt;petId&gt;.
/// </summary>
public class PetInfo
{
	public string Name;
}
