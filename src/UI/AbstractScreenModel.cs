/// <summary>
/// Base of the models that screens are opened with (Models.CareerModel, CareerStepModel,
/// CompetitionModel, StageModel).
/// </summary>
public abstract class AbstractScreenModel
{
}
