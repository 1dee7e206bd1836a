namespace MVVMFramework
{
    /// <summary>
    /// Base of the view models that wrap one model.
    /// </summary>
    public abstract class ViewModelBase<TModel> : ObservableObject
    {
        protected ViewModelBase(TModel model)
        {
            Model = model;
        }

        public TModel Model { get; set; }
    }
}
