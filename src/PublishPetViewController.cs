/// <summary>
/// Empty view controller that adds nothing beyond the ViewController base.
/// </summary>
public class PublishPetViewController : ViewController { }
