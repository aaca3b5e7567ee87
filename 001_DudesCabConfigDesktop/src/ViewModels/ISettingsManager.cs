namespace DudesCabConfig.ViewModels;

public abstract class ISettingsManager
{
    public abstract void Load(ref Settings settings);
    public abstract void Save(Settings settings);
}
