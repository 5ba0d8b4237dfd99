namespace FileHandler
{
    internal enum FltCodes
    {
        /// <summary>
        /// Zero is the undefined code, so a field that was never set reads as undefined.
        /// </summary>
        FLT_UNDEFINED_FAULT_CODE = 0,
        /// <summary>
        /// int.MaxValue &amp; 0xffff keeps the low 16 bits, which gives 65535, so fault codes fit
        /// in 16 bits.
        /// </summary>
        FLT_LAST_CODE = (int)(int.MaxValue & 0xffff)
    }
    internal enum FltIDs
    {
        /// <summary>
        /// Zero here also stands for an unset fault ID; FLT_ALL_IDS covers it as well.
        /// </summary>
        FLT_UNDEFINED_FAULT_ID              = 0,   //!< Undefined fault ID
        FLT_OVERCURRENT_ID_HW               = 1,   //!< HW overcurrent status
        FLT_OVERCURRENT_ID_FAULT            = 2,   //!< FW overcurrent status      
        FLT_OVERCURRENT_DRIVER_ID_FAULT     = 3,    //!< Driver overcurrent 
        FLT_OVERCURRENT_PHASE_ID_FAULT      = 4,    //!< Phase overcurrent
        /// <summary>
        /// IDs are grouped in blocks of ten by fault kind, with the hardware, fault and alarm
        /// variants as neighbouring values inside each block.
        /// </summary>
        FLT_OVERVOLTAGE_ID_HW               = 10,  //!< HW overvoltage status
        FLT_OVERVOLTAGE_ID_FAULT            = 11,  //!< Overvoltage fault status
        FLT_OVERVOLTAGE_ID_ALARM            = 12,  //!< Overvoltage alarm status
        FLT_EARTHFAULT_ID_HW                = 20,  //!< HW earthfault status
        FLT_EARTHFAULT_ID_FAULT             = 21,  //!< Earthfault fault status
        FLT_CHARGINGSWITCH_ID_FAULT         = 40,   //!< Chargingswitch status
        FLT_SATURATION_ID_FAULT             = 60,   //!< Saturation fault ID
        FLT_SATURATION_PHASE_ID_FAULT       = 61,    //!< Saturation phase fault ID
        FLT_UNDERVOLTAGE_ID_FAULT           = 80,  //!< Undervoltage fault status
        FLT_UNDERVOLTAGE_ID_ALARM           = 81,  //!< Undervoltage warning status
        FLT_INPUTPHASE_ID_FAULT_HW          = 90, //!< HW Inputphase Status
        FLT_INPUTPHASE_ID_FAULT_SW          = 91,
        FLT_B0_INPUTPHASE_ID_FAULT_SW       = 92,
        FLT_B1_INPUTPHASE_ID_FAULT_SW       = 93,
        FLT_OUTPUTPHASE_ID_FAULT            = 100, //!< Outputphase(Uloop) Status
        FLT_BRAKECHOPPER_ID_FAULT           = 110,   //!< Brakechopper saturation status
        FLT_BRAKECHOPPER_SATURATION_ID      = 111,   //!< Brakechopper saturation status
        FLT_UNDERTEMP_ID_FAULT              = 120,  //!< Undertemperature fault status
        FLT_UNDERTEMP_ID_ALARM              = 121,  //!< Undertemperature alarm status
        FLT_OVERTEMP_HS_ID_FAULT            = 130,  //!< Overtemperature HS status
        FLT_OVERTEMP_HS_ID_ALARM            = 131,  //!< Heatsink Temp alarm status
        FLT_OVERTEMP_BO_ID_FAULT            = 132,  //!< Overtemperature Boardctrl status
        FLT_OVERTEMP_BO_ID_ALARM            = 133,  //!< Boardctrl temp alarm status
        FLT_OVERTEMP_AUX_1_ID_FAULT         = 134,   //!< Aux temp 1 fault status
        FLT_OVERTEMP_AUX_2_ID_FAULT         = 135,   //!< Aux temp 2 fault status
        FLT_OVERTEMP_AUX_3_ID_FAULT         = 136,   //!< Aux temp 3 fault status
        FLT_OVERTEMP_EXT_ID_FAULT           = 137,   //!< External overtemperature status
        FLT_MOTORSTALL_ID_FAULT             = 140,  //!< Motor stall status
        FLT_MOTOROVERTEMP_ID_FAULT          = 150,  //!< Motor overtemperature status
        FLT_MOTORUNDERLOAD_ID_FAULT         = 160,  //!< Motor underload status
        FLT_UNBALANCE_CURRENT_ID_FAULT      = 170,  //!< Unbalance fault status, current 
        FLT_UNBALANCE_DC_ID_FAULT           = 171,   //!< Unbalance fault status, DC
        FLT_UNBALANCE_PHASE_ID_ALARM        = 172,  //!< Unbalance alarm status       
        FLT_POWER_OVRLD_SHORT_ID_FAULT      = 180,   //!< Short duration power over load fault
        FLT_POWER_OVRLD_LONG_ID_FAULT       = 181,   //!< long duration power over load fault
        FLT_START_ANGLE_ID_FAULT            = 240,   //!< SM: Start angle identification fault
        FLT_MOTOR_CONTOL_ID_FAULT           = 241,   //!< Motor control fault status
        FLT_MOTOR_STARTUP_PREVENT_ID        = 250,   //!< Motor startup prevent event status
        FLT_ATEX_THERMISTOR_ID_FAULT        = 280,   //!< Atex thermistor fault status
        FLT_SAFE_OFF_CHANNEL_A_FAULT        = 290,   //!< DI safe off channel A
        FLT_SAFE_OFF_CHANNEL_B_FAULT        = 291,   //!< DI safe off channel B
        FLT_FAN_ID_FAULT                    = 310,   //!< Fan fault status
        FLT_FAN_ID_ALARM                    = 311,   //!< Fan malfunction status
        FLT_FAN_ID_LIFETIME_ALARM           = 312,   //!< Fan end of lifetime status
        FLT_FIRE_MODE_ALARM                 = 320,   //!< Fire mode alarm status
        /// <summary>
        /// The change, added and removed groups run through slots B to E as the base value plus 2
        /// to 5; the added and removed groups have no plus 1 power-unit entry, unlike the change
        /// groups.
        /// </summary>
        FLT_SAME_DEVCHANGE_ID               = 360,   //!< Same type device replaced in the pos box status
        FLT_SAME_DEVCHANGE_ID_PU            = 361,   //!< Same type power unit replaced in the pos box status
        FLT_SAME_DEVCHANGE_ID_SLOT_B        = 362,   //!< Same type device replaced in the pos box status
        FLT_SAME_DEVCHANGE_ID_SLOT_C        = 363,   //!< Same type device replaced in the pos box status
        FLT_SAME_DEVCHANGE_ID_SLOT_D        = 364,   //!< Same type device replaced in the pos box status
        FLT_SAME_DEVCHANGE_ID_SLOT_E        = 365,   //!< Same type device replaced in the pos box status
        FLT_SAME_DEVADDED_ID                = 370,   //!< Same type device added to the box status
        FLT_SAME_DEVADDED_ID_SLOT_B         = 372,   //!< Same type device added to the box status
        FLT_SAME_DEVADDED_ID_SLOT_C         = 373,   //!< Same type device added to the box status
        FLT_SAME_DEVADDED_ID_SLOT_D         = 374,   //!< Same type device added to the box status
        FLT_SAME_DEVADDED_ID_SLOT_E         = 375,   //!< Same type device added to the box status
        FLT_DEVREMOVED_ID                   = 380,   //!< Device removed from the box status
        FLT_DEVREMOVED_ID_SLOT_B            = 382,   //!< Device removed from the box status
        FLT_DEVREMOVED_ID_SLOT_C            = 383,   //!< Device removed from the box status
        FLT_DEVREMOVED_ID_SLOT_D            = 384,   //!< Device removed from the box status
        FLT_DEVREMOVED_ID_SLOT_E            = 385,   //!< Device removed from the box status
        FLT_DEVUNKNOWN_ID                   = 390,   //!< Device unknown status
        FLT_IGBTTEMP_ID_FAULT               = 400,   //!< IGBT temp fault
        FLT_ENCODER_CH_A_ID_FAULT           = 420,   //!< Encoder chA fault ID
        FLT_ENCODER_CH_B_ID_FAULT           = 421,   //!< Encoder chB fault ID
        FLT_ENCODER_CH_BOTH_ID_FAULT        = 422,   //!< Encoder both channels fault ID
        FLT_ENCODER_REVERSED_ID_FAULT       = 423,   //!< Encoder reversed fault ID
        FLT_ENCODER_BRD_MISSING_ID_FAULT    = 424,   //!< Enc board missing fault ID
        FLT_ENCODER_ESS_ID_FAULT            = 425,    //!< Encoder ESS error, sent by safety
        FLT_ENCODER_WHEEL_WEAR_ID_FAULT     = 426,   //!< Encoder wheel wear error
        FLT_ENCODER_MAX_ACC_EXCEEDED        = 427,   //!< Encoder wheel wear error
        FLT_DIFF_DEVCHANGE_ID               = 430,   //!< Different kind of device replaced
        FLT_DIFF_DEVCHANGE_ID_PU            = 431,   //!< Different kind of device replaced
        FLT_DIFF_DEVCHANGE_ID_SLOT_B        = 432,   //!< Different kind of device replaced
        FLT_DIFF_DEVCHANGE_ID_SLOT_C        = 433,   //!< Different kind of device replaced
        FLT_DIFF_DEVCHANGE_ID_SLOT_D        = 434,   //!< Different kind of device replaced
        FLT_DIFF_DEVCHANGE_ID_SLOT_E        = 435,   //!< Different kind of device replaced
        FLT_DIFF_DEVADDED_ID                = 440,   //!< Different kind of device added
        FLT_DIFF_DEVADDED_ID_PU             = 441,   //!< Different kind of device added
        FLT_DIFF_DEVADDED_ID_SLOT_B         = 442,   //!< Different kind of device added
        FLT_DIFF_DEVADDED_ID_SLOT_C         = 443,   //!< Different kind of device added
        FLT_DIFF_DEVADDED_ID_SLOT_D         = 444,   //!< Different kind of device added
        FLT_DIFF_DEVADDED_ID_SLOT_E         = 445,   //!< Different kind of device added
        FLT_SAFETY_JUMPER_INSTALLED_ID      = 500,
        FLT_STO_BOARD_TOO_MANY_ID           = 501,
        FLT_STO_INCORRECT_SLOT_ID           = 502,
        FLT_SAFETY_JUMPER_MISSING_ID        = 503,
        FLT_SAFETY_JUMPER_INCORRECTLY_ID    = 504,
        FLT_STO_JUMPER_MISSING_ID           = 505,
        FLT_SAFETY_COMMUNICATION_ID         = 506,
        FLT_SAFETY_HW_SUPPORT_FAULT_ID      = 507,   //!< HW does not support Safety functionality 
        FLT_SAFETY_INTERNAL_FAULT_ID        = 520,
        FLT_STO_ATEX_FAULT_ID               = 521,
        FLT_STO_SHORT_CIRCUIT_ID            = 522,
        FLT_SAFETY_LINE_TEST_ID             = 523,
        FLT_SAFETY_OVERVOLTAGE_ID           = 524,
        FLT_SAFETY_UNDERVOLTAGE_ID          = 525,
        FLT_SAFETY_MEMORY_CPU_ID            = 526,
        FLT_SAFETY_MODULE_FAULT_ID          = 527,
        /// <summary>
        /// The value 530 is an event rather than an error, so it is kept out of error lists even
        /// though it sits among the safety IDs.
        /// </summary>
        FLT_STO_ACTIVATED_ID                = 530,   //!<  Note! Not an error, but a event code => not included in error list :)
        FLT_POWERBUS_ID_FAULT               = 600,   //!< DC-bus (PU) voltage fault status
        FLT_POWERBUS_ID_ALARM               = 601,   //!< DC-bus voltage warning status
        FLT_WATCHDOG_ID_FAULT               = 602,   //!< Internal device communication fault status (HW watchdog)
        FLT_AUXPOWER_PU_ID_FAULT            = 603,   //!< PU power supply fault status 
        FLT_PHASEFAULT_ID_FAULT             = 604,   //!< Power Stage Phasefault status
        FLT_CPLDTRIP_ID_FAULT               = 605,   //!< Power Stage CplD trip status
        /// <summary>
        /// The short tag in the trailing comment names the component that reports the fault, and
        /// the text after the second marker gives its name in that component.
        /// </summary>
        FLT_INCOMPATIBLE_SWS_ID_FAULT       = 606,   // simulator    //POWER_INCOMPATIBLE_SWS 
        FLT_NO_POWER_SW_FOUND_ID_FAULT      = 607,   // cm/pi        //POWER_NO_SW_FOUND
        FLT_CPU_OVERLOAD_ID_FAULT           = 608,   // pi           //CPU_OVERLOAD
        FLT_MEMORY_ACCESS_ID_FAULT          = 609,   // pi           //INTERNAL_MEMORY_ACCESS
        FLT_DEV_PROPERTY_MISSING_ID_FAULT   = 610,    // pi           //INTERNAL_DEV_PROP_MISSING_ERR
        FLT_AUTHENTICATION_ERR_ID_FAULT     = 611,    // cmp/pi       //AUTHENTICATION_ERR
        FLT_MODULATOR_UPD_TO_ID_FAULT       = 612,    //             //Modulator update board update timeout
        FLT_POWER_EXTERNAL_ID_FAULT         = 613,    //             //External fault
        FLT_CONFIGURATION_ERR_ID_FAULT      = 614,    //             //Power unit is not able to initialize properly, because of content of memory (software missing etc.).
        FLT_PB100M_PROCESS_DATA_FAULT       = 615,    //             //PB module configuration error: The process data length defined in GSDML-file does not match the configured in configuration tool
        FLT_PB100M_CONFIRM_SOCKET_FAULT     = 616,    //             //Not enough data send to PB master
        FLT_INCOMPATIBLE_SWS_MSC_ID_FAULT   = 617,    // pb           //POWER_INCOMPATIBLE_SWS
        /// <summary>
        /// Values 640 and up belong to the INU/AFE power stage. Several of them mirror earlier IDs,
        /// for example 650 matches the overcurrent ID 1 on the AFE side.
        /// </summary>
        FLT_INU_AFE_COMM_ID_FAULT           = 640,   //!< [INU/AFE] Communication failure (NAMUR), no INU2AFE/AFE2INU communication
        FLT_INU_AFE_COMM_ID_ALARM           = 641,   //!< [INU/AFE] Communication disturbance (NAMUR), INU2AFE/AFE2INU communication failure counter exceeds warning limit
        FLT_AUXPOWER_PU_ID_FAULT_AFE        = 642,   //!< [INU/AFE] PU auxiliary power supply failure (NAMUR), no DSP SW ready signal 
        FLT_PHASEFAULT_ID_FAULT_AFE         = 643,   //!< [INU/AFE] Power Stage Phasefault failure (NAMUR), Phasefault signal ON
        FLT_CPLDTRIP_ID_FAULT_AFE           = 644,   //!< [INU/AFE] Power Stage CplD trip failure (NAMUR), CplD trip/HW FF signal ON
        FLT_INCOMPATIBLE_SWS_ID_FAULT_AFE   = 645,
        FLT_NO_AFE_SW_FOUND_ID_FAULT        = 646,   //!< [AFE] No software found    
        FLT_SOFTWARE_START_FAILED           = 647,   //!< Software start timeout error   
        FLT_UNKNOWN_FUNCTION_BLOCK_FAULT    = 648,   //!< Unknown function block fault     
        FLT_RESOURCE_OVERLOAD_ALARM         = 649,   //!< Resource overload alarm  (overload of some resource like dynamic memory, dsp up time etc.)  
        FLT_OVERCURRENT_ID_HW_AFE           = 650,   //!< [AFE] HW overcurrent status
        FLT_OVERCURRENT_ID_FAULT_AFE        = 651,   //!< [AFE] FW overcurrent status        
        FLT_EARTHFAULT_ID_HW_AFE            = 652,   //!< [AFE] HW earthfault status
        FLT_EARTHFAULT_ID_FAULT_AFE         = 653,   //!< [AFE] Earthfault fault status
        FLT_CHARGINGSWITCH_ID_FAULT_AFE     = 654,   //!< [AFE] Chargingswitch status     
        FLT_SATURATION_ID_FAULT_AFE         = 655,   //!< [AFE] Saturation fault ID      
        FLT_UNDERTEMP_ID_FAULT_AFE          = 656,   //!< [AFE] Undertemperature fault status
        FLT_UNDERTEMP_ID_ALARM_AFE          = 657,   //!< [AFE] Undertemperature warning status      
        FLT_OVERTEMP_ID_FAULT_AFE           = 658,   //!< [AFE] Overtemperature fault status 
        FLT_OVERTEMP_ID_ALARM_AFE           = 659,   //!< [AFE] Overtemperature alarm status      
        FLT_IGBTTEMP_ID_FAULT_AFE           = 660,   //!< [AFE]   IGBT temp fault      
        FLT_POWER_SW_UPDATING               = 661,   //!< [AFE]  Device is updating power software event
		FLT_BATTERY_LOW_ALARM               = 662,   //!< Battery low alarm
		FLT_SW_UPDATED_INFO                 = 663,   //!< Software updated information event
		FLT_DYNAMIC_BRAKE                   = 664,   //!< Emergency stop or stop requested when drive is configured for coast stop mode
        FLT_EEPROM_CORRUPT                  = 665,   //!< Eeprom corrupt, using restore
        /// <summary>
        /// The value 666 is not assigned anywhere in this list.
        /// </summary>
        FLT_ETHERNET_STATUS_ALARM           = 667,   //!< Ethernet link down or network communication down status
        FLT_SIGNAL_COMP_FAIL                = 668,   //!< Signal comparison fail ID
        FLT_ACTIVE_ZCS                      = 669,   //!< Active Zero current shutdown ID
        FLT_UNSUPPORTED_APP_FAULT           = 700,   //!< Application communication - unsupported application fault 
        FLT_UNSUPPORTED_BOARD_INFO          = 701,   //< Device is in unsupported board slot
        FLT_POWER_CONFIGURATION_FAULT       = 702,   //< Power configuration not allowed
        FLT_FREQ_HIGH_TRIP_ID               = 811,   //!< Frequency high trip (OF1)
        FLT_FREQ_HIGH_ALARM_ID              = 812,   //!< Frequency high alarm (OF2)
        FLT_FREQ_LOW_TRIP_ID                = 813,   //!< Frequency low trip (UF1)
        FLT_FREQ_LOW_ALARM_ID               = 814,   //!< Frequency low alarm (UF2)
        FLT_CHARGING_SUPERV_ID              = 815,   //!< UDC supervision during grid charging of AFE
        /// <summary>
        /// 2000 marks the end of the supported range and is never used as a real fault ID.
        /// </summary>
        FLT_LAST_SUPPORTED_ID               = 2000,  //!< gap, not to be used
        /// <summary>
        /// 4000 is reserved and never used as a real fault ID.
        /// </summary>
        FLT_NOT_IN_USE_ID                   = 4000,   //!< For definitions of M300 spesific internal errors
        /// <summary>
        /// -1 has every bit set, so as a mask it matches every ID, including the undefined ID 0.
        /// </summary>
        FLT_ALL_IDS                         = -1,  //!< Defined as -1 to match e.g. mask parameter. FLT_ALL_IDS includes also undefined fault i.e. 0.        
        /// <summary>
        /// int.MaxValue makes the enum span the full int range, so any ID value received fits in
        /// this type.
        /// </summary>
        FLT_EXTRA                           = int.MaxValue
    }
    internal enum FltMode
    {
        /// <summary>
        /// Modes start at 1, so the default value 0 is not a valid mode.
        /// </summary>
        FLT_MODE_FAULT						= 1,
		FLT_MODE_ALARM                      = 2,
		FLT_MODE_INFO						= 3,
		FLT_MODE_AR							= 4,
		FLT_MODE_AF							= 5,
		FLT_MODE_AR_PENDING					= 6,
		/// <summary>
		/// FLT_MODE_COUNT takes the next value, 7. Ranges sized by it include the unused value 0,
		/// and new modes must go above it to keep it last.
		/// </summary>
		FLT_MODE_COUNT
    }
}
