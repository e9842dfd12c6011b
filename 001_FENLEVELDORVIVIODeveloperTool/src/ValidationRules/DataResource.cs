using System.Windows;

namespace FENLEVEL.DORVIVIO.DeveloperTool.ValidationRules
{
    #region Helper classes
    /// <summary>
    /// Resource class that can be binded to the validation rules
    /// </summary>
    public class DataResource : Freezable
    {
        /// <summary>
        /// CreateInstanceCore calls Activator.CreateInstance, so this type and any subclass need a
        /// public parameterless constructor.
        /// </summary>
        public DataResource()
        { }

        /// <summary>
        /// Dependecy Property for the Binding Source
        /// </summary>
        public static readonly DependencyProperty BindingTargetProperty = DependencyProperty.Register("BindingTarget", typeof(object), typeof(DataResource), new UIPropertyMetadata(null));

        public object BindingTarget
        {
            get { return GetValue(BindingTargetProperty); }
            set { SetValue(BindingTargetProperty, value); }
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Method is used for freezablecore property copy from source freezable
        /// </summary>
        /// <param name="sourceFreezable"></param>
        protected sealed override void CloneCore(Freezable sourceFreezable)
        {
            base.CloneCore(sourceFreezable);
        }

        //---------------------------------------------------------------------------------
        /// <summary>
        /// Methods creates the instance of freezableCore
        /// </summary>
        /// <returns></returns>
        protected override Freezable CreateInstanceCore()
        {
            // Uses the runtime type, so a subclass clones to its own type rather than to
            // DataResource.
            return (Freezable)System.Activator.CreateInstance(this.GetType());
        }
    }

    #endregion

}
