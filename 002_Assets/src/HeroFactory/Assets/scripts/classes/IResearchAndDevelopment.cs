//Marks the facade that runs research and development
public interface IResearchAndDevelopment
{
}
