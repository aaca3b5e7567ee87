/*
 * Declares a set of internal sealed classes, each holding one static readonly field named Instance
 * that is typed as its own class, and no other members. The first eight carry names that
 * NativeHidManager uses as call targets while it runs the device monitor, lists device paths and
 * builds its FriendlyName and IsSupported answers. Because Instance is static readonly, only the
 * class's own static initialization can set it, never code outside the class. Every class is
 * sealed, so no type can derive from one, and the protected internal modifier on some fields
 * reaches no further than internal does.
 */
namespace HidSharp
{
    /// <summary>
    /// NativeHidManager.Run names this class when it hands readyCallback on. That call comes after
    /// the monitor descriptor and its event mask are placed in the poll array, and before the poll
    /// loop starts.
    /// </summary>
    internal sealed class ActionInvoker
    {
        protected internal static readonly ActionInvoker Instance;
    }

    /// <summary>
    /// GetHidDeviceKeys gets the List&lt;string&gt; it fills with device paths from a call on this
    /// class. That call is made before any native context is created, so the list exists even when
    /// context creation returns zero.
    /// </summary>
    internal sealed class StringListFactory
    {
        internal static readonly StringListFactory Instance;
    }

    /// <summary>
    /// GetHidDeviceKeys calls through this class with the list and one entry name each time the
    /// enumerator yields a non-null name.
    /// </summary>
    internal sealed class StringListAppender
    {
        protected internal static readonly StringListAppender Instance;
    }

    /// <summary>
    /// GetSerialDeviceKeys gets its candidate paths as a string array through this class, passing
    /// one table string, and then filters them with IsSerialPortName.
    /// </summary>
    internal sealed class PathLister
    {
        internal static readonly PathLister Instance;
    }

    /// <summary>
    /// FriendlyName passes three strings through this class in a fixed order: the prefix, then the
    /// library name or its fallback, then the suffix.
    /// </summary>
    internal sealed class TextJoiner
    {
        internal static readonly TextJoiner Instance;
    }

    /// <summary>
    /// IsSupported passes the current OperatingSystemInfo through this class and casts the result
    /// to int. It compares that with a table constant before making any native query.
    /// </summary>
    internal sealed class PlatformIdReader
    {
        protected internal static readonly PlatformIdReader Instance;
    }

    /// <summary>
    /// IsSupported passes the reported system name and a table string through this class as the
    /// second of its four chained conditions.
    /// </summary>
    internal sealed class TextComparer
    {
        internal static readonly TextComparer Instance;
    }

    /// <summary>
    /// IsSupported builds the minimum release version through this class from three table
    /// constants, and VersionCompare.AtLeast checks the running release against it.
    /// </summary>
    internal sealed class VersionFactory
    {
        internal static readonly VersionFactory Instance;
    }

    /// <summary>
    /// Begins the numbered run CallProxy001 to CallProxy191, one class per number. Every class in
    /// the run has the same shape: a single static readonly Instance field of its own type, with
    /// either internal or protected internal access.
    /// </summary>
    internal sealed class CallProxy001
    {
        internal static readonly CallProxy001 Instance;
    }

    internal sealed class CallProxy002
    {
        protected internal static readonly CallProxy002 Instance;
    }

    internal sealed class CallProxy003
    {
        protected internal static readonly CallProxy003 Instance;
    }

    internal sealed class CallProxy004
    {
        protected internal static readonly CallProxy004 Instance;
    }

    internal sealed class CallProxy005
    {
        internal static readonly CallProxy005 Instance;
    }

    internal sealed class CallProxy006
    {
        protected internal static readonly CallProxy006 Instance;
    }

    internal sealed class CallProxy007
    {
        internal static readonly CallProxy007 Instance;
    }

    internal sealed class CallProxy008
    {
        internal static readonly CallProxy008 Instance;
    }

    internal sealed class CallProxy009
    {
        internal static readonly CallProxy009 Instance;
    }

    internal sealed class CallProxy010
    {
        protected internal static readonly CallProxy010 Instance;
    }

    internal sealed class CallProxy011
    {
        protected internal static readonly CallProxy011 Instance;
    }

    internal sealed class CallProxy012
    {
        internal static readonly CallProxy012 Instance;
    }

    internal sealed class CallProxy013
    {
        internal static readonly CallProxy013 Instance;
    }

    internal sealed class CallProxy014
    {
        protected internal static readonly CallProxy014 Instance;
    }

    internal sealed class CallProxy015
    {
        internal static readonly CallProxy015 Instance;
    }

    internal sealed class CallProxy016
    {
        protected internal static readonly CallProxy016 Instance;
    }

    internal sealed class CallProxy017
    {
        protected internal static readonly CallProxy017 Instance;
    }

    internal sealed class CallProxy018
    {
        protected internal static readonly CallProxy018 Instance;
    }

    internal sealed class CallProxy019
    {
        protected internal static readonly CallProxy019 Instance;
    }

    internal sealed class CallProxy020
    {
        protected internal static readonly CallProxy020 Instance;
    }

    internal sealed class CallProxy021
    {
        protected internal static readonly CallProxy021 Instance;
    }

    internal sealed class CallProxy022
    {
        protected internal static readonly CallProxy022 Instance;
    }

    internal sealed class CallProxy023
    {
        protected internal static readonly CallProxy023 Instance;
    }

    internal sealed class CallProxy024
    {
        protected internal static readonly CallProxy024 Instance;
    }

    internal sealed class CallProxy025
    {
        internal static readonly CallProxy025 Instance;
    }

    internal sealed class CallProxy026
    {
        protected internal static readonly CallProxy026 Instance;
    }

    internal sealed class CallProxy027
    {
        protected internal static readonly CallProxy027 Instance;
    }

    internal sealed class CallProxy028
    {
        internal static readonly CallProxy028 Instance;
    }

    internal sealed class CallProxy029
    {
        protected internal static readonly CallProxy029 Instance;
    }

    internal sealed class CallProxy030
    {
        internal static readonly CallProxy030 Instance;
    }

    internal sealed class CallProxy031
    {
        internal static readonly CallProxy031 Instance;
    }

    internal sealed class CallProxy032
    {
        protected internal static readonly CallProxy032 Instance;
    }

    internal sealed class CallProxy033
    {
        protected internal static readonly CallProxy033 Instance;
    }

    internal sealed class CallProxy034
    {
        protected internal static readonly CallProxy034 Instance;
    }

    internal sealed class CallProxy035
    {
        internal static readonly CallProxy035 Instance;
    }

    internal sealed class CallProxy036
    {
        protected internal static readonly CallProxy036 Instance;
    }

    internal sealed class CallProxy037
    {
        internal static readonly CallProxy037 Instance;
    }

    internal sealed class CallProxy038
    {
        internal static readonly CallProxy038 Instance;
    }

    internal sealed class CallProxy039
    {
        protected internal static readonly CallProxy039 Instance;
    }

    internal sealed class CallProxy040
    {
        protected internal static readonly CallProxy040 Instance;
    }

    internal sealed class CallProxy041
    {
        protected internal static readonly CallProxy041 Instance;
    }

    internal sealed class CallProxy042
    {
        internal static readonly CallProxy042 Instance;
    }

    internal sealed class CallProxy043
    {
        protected internal static readonly CallProxy043 Instance;
    }

    internal sealed class CallProxy044
    {
        internal static readonly CallProxy044 Instance;
    }

    internal sealed class CallProxy045
    {
        protected internal static readonly CallProxy045 Instance;
    }

    internal sealed class CallProxy046
    {
        protected internal static readonly CallProxy046 Instance;
    }

    internal sealed class CallProxy047
    {
        protected internal static readonly CallProxy047 Instance;
    }

    internal sealed class CallProxy048
    {
        protected internal static readonly CallProxy048 Instance;
    }

    internal sealed class CallProxy049
    {
        protected internal static readonly CallProxy049 Instance;
    }

    internal sealed class CallProxy050
    {
        internal static readonly CallProxy050 Instance;
    }

    internal sealed class CallProxy051
    {
        internal static readonly CallProxy051 Instance;
    }

    internal sealed class CallProxy052
    {
        internal static readonly CallProxy052 Instance;
    }

    internal sealed class CallProxy053
    {
        protected internal static readonly CallProxy053 Instance;
    }

    internal sealed class CallProxy054
    {
        internal static readonly CallProxy054 Instance;
    }

    internal sealed class CallProxy055
    {
        protected internal static readonly CallProxy055 Instance;
    }

    internal sealed class CallProxy056
    {
        protected internal static readonly CallProxy056 Instance;
    }

    internal sealed class CallProxy057
    {
        internal static readonly CallProxy057 Instance;
    }

    internal sealed class CallProxy058
    {
        protected internal static readonly CallProxy058 Instance;
    }

    internal sealed class CallProxy059
    {
        protected internal static readonly CallProxy059 Instance;
    }

    internal sealed class CallProxy060
    {
        internal static readonly CallProxy060 Instance;
    }

    internal sealed class CallProxy061
    {
        internal static readonly CallProxy061 Instance;
    }

    internal sealed class CallProxy062
    {
        internal static readonly CallProxy062 Instance;
    }

    internal sealed class CallProxy063
    {
        internal static readonly CallProxy063 Instance;
    }

    internal sealed class CallProxy064
    {
        protected internal static readonly CallProxy064 Instance;
    }

    internal sealed class CallProxy065
    {
        protected internal static readonly CallProxy065 Instance;
    }

    internal sealed class CallProxy066
    {
        internal static readonly CallProxy066 Instance;
    }

    internal sealed class CallProxy067
    {
        protected internal static readonly CallProxy067 Instance;
    }

    internal sealed class CallProxy068
    {
        internal static readonly CallProxy068 Instance;
    }

    internal sealed class CallProxy069
    {
        internal static readonly CallProxy069 Instance;
    }

    internal sealed class CallProxy070
    {
        internal static readonly CallProxy070 Instance;
    }

    internal sealed class CallProxy071
    {
        protected internal static readonly CallProxy071 Instance;
    }

    internal sealed class CallProxy072
    {
        internal static readonly CallProxy072 Instance;
    }

    internal sealed class CallProxy073
    {
        internal static readonly CallProxy073 Instance;
    }

    internal sealed class CallProxy074
    {
        internal static readonly CallProxy074 Instance;
    }

    internal sealed class CallProxy075
    {
        internal static readonly CallProxy075 Instance;
    }

    internal sealed class CallProxy076
    {
        internal static readonly CallProxy076 Instance;
    }

    internal sealed class CallProxy077
    {
        protected internal static readonly CallProxy077 Instance;
    }

    internal sealed class CallProxy078
    {
        protected internal static readonly CallProxy078 Instance;
    }

    internal sealed class CallProxy079
    {
        protected internal static readonly CallProxy079 Instance;
    }

    internal sealed class CallProxy080
    {
        protected internal static readonly CallProxy080 Instance;
    }

    internal sealed class CallProxy081
    {
        internal static readonly CallProxy081 Instance;
    }

    internal sealed class CallProxy082
    {
        protected internal static readonly CallProxy082 Instance;
    }

    internal sealed class CallProxy083
    {
        protected internal static readonly CallProxy083 Instance;
    }

    internal sealed class CallProxy084
    {
        internal static readonly CallProxy084 Instance;
    }

    internal sealed class CallProxy085
    {
        internal static readonly CallProxy085 Instance;
    }

    internal sealed class CallProxy086
    {
        protected internal static readonly CallProxy086 Instance;
    }

    internal sealed class CallProxy087
    {
        internal static readonly CallProxy087 Instance;
    }

    internal sealed class CallProxy088
    {
        protected internal static readonly CallProxy088 Instance;
    }

    internal sealed class CallProxy089
    {
        internal static readonly CallProxy089 Instance;
    }

    internal sealed class CallProxy090
    {
        protected internal static readonly CallProxy090 Instance;
    }

    internal sealed class CallProxy091
    {
        protected internal static readonly CallProxy091 Instance;
    }

    internal sealed class CallProxy092
    {
        internal static readonly CallProxy092 Instance;
    }

    internal sealed class CallProxy093
    {
        protected internal static readonly CallProxy093 Instance;
    }

    internal sealed class CallProxy094
    {
        protected internal static readonly CallProxy094 Instance;
    }

    internal sealed class CallProxy095
    {
        protected internal static readonly CallProxy095 Instance;
    }

    internal sealed class CallProxy096
    {
        protected internal static readonly CallProxy096 Instance;
    }

    internal sealed class CallProxy097
    {
        protected internal static readonly CallProxy097 Instance;
    }

    internal sealed class CallProxy098
    {
        protected internal static readonly CallProxy098 Instance;
    }

    internal sealed class CallProxy099
    {
        internal static readonly CallProxy099 Instance;
    }

    internal sealed class CallProxy100
    {
        protected internal static readonly CallProxy100 Instance;
    }

    internal sealed class CallProxy101
    {
        protected internal static readonly CallProxy101 Instance;
    }

    internal sealed class CallProxy102
    {
        internal static readonly CallProxy102 Instance;
    }

    internal sealed class CallProxy103
    {
        protected internal static readonly CallProxy103 Instance;
    }

    internal sealed class CallProxy104
    {
        internal static readonly CallProxy104 Instance;
    }

    internal sealed class CallProxy105
    {
        internal static readonly CallProxy105 Instance;
    }

    internal sealed class CallProxy106
    {
        internal static readonly CallProxy106 Instance;
    }

    internal sealed class CallProxy107
    {
        protected internal static readonly CallProxy107 Instance;
    }

    internal sealed class CallProxy108
    {
        internal static readonly CallProxy108 Instance;
    }

    internal sealed class CallProxy109
    {
        protected internal static readonly CallProxy109 Instance;
    }

    internal sealed class CallProxy110
    {
        protected internal static readonly CallProxy110 Instance;
    }

    internal sealed class CallProxy111
    {
        protected internal static readonly CallProxy111 Instance;
    }

    internal sealed class CallProxy112
    {
        protected internal static readonly CallProxy112 Instance;
    }

    internal sealed class CallProxy113
    {
        protected internal static readonly CallProxy113 Instance;
    }

    internal sealed class CallProxy114
    {
        internal static readonly CallProxy114 Instance;
    }

    internal sealed class CallProxy115
    {
        protected internal static readonly CallProxy115 Instance;
    }

    internal sealed class CallProxy116
    {
        protected internal static readonly CallProxy116 Instance;
    }

    internal sealed class CallProxy117
    {
        internal static readonly CallProxy117 Instance;
    }

    internal sealed class CallProxy118
    {
        internal static readonly CallProxy118 Instance;
    }

    internal sealed class CallProxy119
    {
        protected internal static readonly CallProxy119 Instance;
    }

    internal sealed class CallProxy120
    {
        protected internal static readonly CallProxy120 Instance;
    }

    internal sealed class CallProxy121
    {
        internal static readonly CallProxy121 Instance;
    }

    internal sealed class CallProxy122
    {
        protected internal static readonly CallProxy122 Instance;
    }

    internal sealed class CallProxy123
    {
        protected internal static readonly CallProxy123 Instance;
    }

    internal sealed class CallProxy124
    {
        protected internal static readonly CallProxy124 Instance;
    }

    internal sealed class CallProxy125
    {
        protected internal static readonly CallProxy125 Instance;
    }

    internal sealed class CallProxy126
    {
        internal static readonly CallProxy126 Instance;
    }

    internal sealed class CallProxy127
    {
        internal static readonly CallProxy127 Instance;
    }

    internal sealed class CallProxy128
    {
        protected internal static readonly CallProxy128 Instance;
    }

    internal sealed class CallProxy129
    {
        internal static readonly CallProxy129 Instance;
    }

    internal sealed class CallProxy130
    {
        protected internal static readonly CallProxy130 Instance;
    }

    internal sealed class CallProxy131
    {
        protected internal static readonly CallProxy131 Instance;
    }

    internal sealed class CallProxy132
    {
        protected internal static readonly CallProxy132 Instance;
    }

    internal sealed class CallProxy133
    {
        internal static readonly CallProxy133 Instance;
    }

    internal sealed class CallProxy134
    {
        protected internal static readonly CallProxy134 Instance;
    }

    internal sealed class CallProxy135
    {
        protected internal static readonly CallProxy135 Instance;
    }

    internal sealed class CallProxy136
    {
        protected internal static readonly CallProxy136 Instance;
    }

    internal sealed class CallProxy137
    {
        protected internal static readonly CallProxy137 Instance;
    }

    internal sealed class CallProxy138
    {
        internal static readonly CallProxy138 Instance;
    }

    internal sealed class CallProxy139
    {
        internal static readonly CallProxy139 Instance;
    }

    internal sealed class CallProxy140
    {
        protected internal static readonly CallProxy140 Instance;
    }

    internal sealed class CallProxy141
    {
        protected internal static readonly CallProxy141 Instance;
    }

    internal sealed class CallProxy142
    {
        internal static readonly CallProxy142 Instance;
    }

    internal sealed class CallProxy143
    {
        internal static readonly CallProxy143 Instance;
    }

    internal sealed class CallProxy144
    {
        internal static readonly CallProxy144 Instance;
    }

    internal sealed class CallProxy145
    {
        internal static readonly CallProxy145 Instance;
    }

    internal sealed class CallProxy146
    {
        protected internal static readonly CallProxy146 Instance;
    }

    internal sealed class CallProxy147
    {
        protected internal static readonly CallProxy147 Instance;
    }

    internal sealed class CallProxy148
    {
        protected internal static readonly CallProxy148 Instance;
    }

    internal sealed class CallProxy149
    {
        protected internal static readonly CallProxy149 Instance;
    }

    internal sealed class CallProxy150
    {
        protected internal static readonly CallProxy150 Instance;
    }

    internal sealed class CallProxy151
    {
        internal static readonly CallProxy151 Instance;
    }

    internal sealed class CallProxy152
    {
        protected internal static readonly CallProxy152 Instance;
    }

    internal sealed class CallProxy153
    {
        internal static readonly CallProxy153 Instance;
    }

    internal sealed class CallProxy154
    {
        internal static readonly CallProxy154 Instance;
    }

    internal sealed class CallProxy155
    {
        internal static readonly CallProxy155 Instance;
    }

    internal sealed class CallProxy156
    {
        protected internal static readonly CallProxy156 Instance;
    }

    internal sealed class CallProxy157
    {
        internal static readonly CallProxy157 Instance;
    }

    internal sealed class CallProxy158
    {
        internal static readonly CallProxy158 Instance;
    }

    internal sealed class CallProxy159
    {
        protected internal static readonly CallProxy159 Instance;
    }

    internal sealed class CallProxy160
    {
        internal static readonly CallProxy160 Instance;
    }

    internal sealed class CallProxy161
    {
        protected internal static readonly CallProxy161 Instance;
    }

    internal sealed class CallProxy162
    {
        internal static readonly CallProxy162 Instance;
    }

    internal sealed class CallProxy163
    {
        internal static readonly CallProxy163 Instance;
    }

    internal sealed class CallProxy164
    {
        protected internal static readonly CallProxy164 Instance;
    }

    internal sealed class CallProxy165
    {
        protected internal static readonly CallProxy165 Instance;
    }

    internal sealed class CallProxy166
    {
        protected internal static readonly CallProxy166 Instance;
    }

    internal sealed class CallProxy167
    {
        internal static readonly CallProxy167 Instance;
    }

    internal sealed class CallProxy168
    {
        protected internal static readonly CallProxy168 Instance;
    }

    internal sealed class CallProxy169
    {
        protected internal static readonly CallProxy169 Instance;
    }

    internal sealed class CallProxy170
    {
        protected internal static readonly CallProxy170 Instance;
    }

    internal sealed class CallProxy171
    {
        protected internal static readonly CallProxy171 Instance;
    }

    internal sealed class CallProxy172
    {
        internal static readonly CallProxy172 Instance;
    }

    internal sealed class CallProxy173
    {
        protected internal static readonly CallProxy173 Instance;
    }

    internal sealed class CallProxy174
    {
        internal static readonly CallProxy174 Instance;
    }

    internal sealed class CallProxy175
    {
        internal static readonly CallProxy175 Instance;
    }

    internal sealed class CallProxy176
    {
        protected internal static readonly CallProxy176 Instance;
    }

    internal sealed class CallProxy177
    {
        internal static readonly CallProxy177 Instance;
    }

    internal sealed class CallProxy178
    {
        protected internal static readonly CallProxy178 Instance;
    }

    internal sealed class CallProxy179
    {
        protected internal static readonly CallProxy179 Instance;
    }

    internal sealed class CallProxy180
    {
        protected internal static readonly CallProxy180 Instance;
    }

    internal sealed class CallProxy181
    {
        protected internal static readonly CallProxy181 Instance;
    }

    internal sealed class CallProxy182
    {
        protected internal static readonly CallProxy182 Instance;
    }

    internal sealed class CallProxy183
    {
        internal static readonly CallProxy183 Instance;
    }

    internal sealed class CallProxy184
    {
        protected internal static readonly CallProxy184 Instance;
    }

    internal sealed class CallProxy185
    {
        internal static readonly CallProxy185 Instance;
    }

    internal sealed class CallProxy186
    {
        internal static readonly CallProxy186 Instance;
    }

    internal sealed class CallProxy187
    {
        internal static readonly CallProxy187 Instance;
    }

    internal sealed class CallProxy188
    {
        protected internal static readonly CallProxy188 Instance;
    }

    internal sealed class CallProxy189
    {
        internal static readonly CallProxy189 Instance;
    }

    internal sealed class CallProxy190
    {
        internal static readonly CallProxy190 Instance;
    }

    internal sealed class CallProxy191
    {
        internal static readonly CallProxy191 Instance;
    }
}
