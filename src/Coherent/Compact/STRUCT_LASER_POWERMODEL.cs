namespace AuroraLaser.Coherent.Compact
{
    /// <summary>
    /// 보정기준이 Watt -> Laser Power(%) 값으로 Aurora 기준
    /// </summary>
    public struct STRUCT_LASER_POWERMODEL
    {
        public eModelType _modelType;

        /// <summary>
        /// _paramA[0] : Front(Before criticalWatt), _paramA[1] : Rear(After criticalWatt)
        /// </summary>
        public double[] _paramA;

        /// <summary>
        /// _paramB[0] : Front(Before Critical Watt), _paramB[1] : Rear(After Critical Watt)
        /// </summary>
        public double[] _paramB;

        /// <summary>
        /// Both arrays always hold two entries: index 0 for the first segment, 1 for the second.
        /// Supplied arrays need at least two entries. Struct copies share the same arrays.
        /// </summary>
        public STRUCT_LASER_POWERMODEL(eModelType modelType, double[] paramA = null, double[] paramB = null)
        {
            _modelType = modelType;

            _paramA = new double[2];
            _paramB = new double[2];

            for (int i = 0; i < 2; i++)
            {
                if (paramA == null)
                    _paramA[i] = 0;
                else
                    _paramA[i] = paramA[i];

                if (paramB == null)
                    _paramB[i] = 0;
                else
                    _paramB[i] = paramB[i];
            }
        }
    }
}
