namespace EvvoTia {
    /// <summary>
    /// Reference type around a settable bool, so all holders of one instance share its value.
    /// </summary>
    public class BoolWrapper {
        public BoolWrapper(bool initialValue) {
            Value = initialValue;
        }

        public bool Value { get; set; }
    }
}
