namespace EvveRo.Properties {
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.VisualStudio.Editors.SettingsDesigner.SettingsSingleFileGenerator"+
        "", "17.7.0.0")]
    public sealed class Settings : global::System.Configuration.ApplicationSettingsBase {
        
        private static Settings defaultInstance = ((Settings)(global::System.Configuration.ApplicationSettingsBase.Synchronized(new Settings())));
        
        public Settings() {
        }
        
        public static Settings Default {
            get {
                return defaultInstance;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string txDoc_About {
            get {
                return ((string)(this["txDoc_About"]));
            }
            set {
                this["txDoc_About"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("")]
        public string txDoc_IAgree {
            get {
                return ((string)(this["txDoc_IAgree"]));
            }
            set {
                this["txDoc_IAgree"] = value;
            }
        }
        
        [global::System.Configuration.UserScopedSettingAttribute()]
        [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [global::System.Configuration.DefaultSettingValueAttribute("M24wIs71zgDo2jP4lpRfxBfEtHIDOhx3zuCMGGc7TWvAlQPzNzEzgm9JD1ENDxPEsT50XdX/doHrLGmC1EPEsk8ANZs" +
            "bPEryRA+Plo8dPQO/kx8u5j+wyCMZ9F/oIeQfcqJlGSiO+kBO7RUlz4xIOBQ6setmxIvV2pJO2nzjSpHyfn4IO+U8TJeeogR" +
            "8x369Lzspm7voZKit9Wb8mbAnhn9usbt7OF/SEIgMelNoKjdYeP2EaazMn9pePaaGRWeTmrwrdBydqFZXEE2/QHr8vwc3JOp" +
            "mcm2riFOpsO4GMJro6aTdOs4rWdxRpPz2F0g1GC8hqX86KJ3J0iaggZJQyCOVAeNPalzbhW/2HMnN5a1mv8HVIqreQfYfIb4" +
            "8rQxnCiS1XMF5aUkm8RzS8khufzZpEmdIqCpi1cNbAoiTGAF7cX15bloXa7F9GOkYpAjeSc8N0hbuGvVgIzmiGZrdcSuMHfQ" +
            "WeTMOwYhaGoUoukjXLWySKIL5yJMG/gwmmLI+oQu8xIZCcCpxUgu8hS5x2WJmhXAAU2rT5XWGDPrlqb54+1thl4PaZY269nP" +
            "Dcse18cYnwBpM3W9x81HnEPxUjVdvVnbXMUIMcQXEWYM1zt0Zn5hdn/DVMW/Gp5RiArBLEnH6k0du30uTgm+xN2K8QyesDeR" +
            "LYDekaP1KtaQM/m6JkBDQodynP0PGujs7xqNpn8T0KLbNdSxpnWxdz9fJd8yH49xbOjqYowdV1Qmgoaf+kWCkXWdqOyDccxF" +
            "M6LIJ1tpU5A1Gqfyo2pEebV6joYrEpkxsWl61Z+hUTao9kBRI1QSOnUC0CwipTIplhrj8FuTwm3HNGmoe2iAYfLgisVxxzTd" +
            "+pLn69zItmRbXSpw7HGZp6mRQz8KyK20SyBSG+9dw86WNjrzzed5FfXb1ndgLn+yN++XZnSUcjzmm9KT4andvOadOQTXsQ3q" +
            "nYdyPy85j6lmS4xxwbndoMnr1Z/7/tAt73K7/VKNqdla/pZoreSMvUh7Xc4rrKfIC/PsTojY/s/yBTA47t8ejEzSMamRrfnJ" +
            "+byZ7kzafrzpxLFiBnHZMBKib5eMAs2tZsLmQ4hF9r32KQP3QsA/UvgM766kRfdjPXotJjrnne4e6NbwRKLJPI0FGX0cpEBp" +
            "DxCjTCnJ4wvJoxQMqn85nEzUw5RX7p0H2O19iGLRne4fo4MyS2L7vHX0UtRqriguF/c/Xes1qCMq7yBRnC3qzAtBcbDQsm1G" +
            "iOis9cbare9lE0TYn795/RFF9gHMDa400hmq1sn+xiNALk1frgobDVIHUGib1Jp0fgqfLB1SOxPgZwL0hzaP9rkRSAqGwG5y" +
            "0paLxQv3H0QWdK8GhOFHar9/HUHjoinnl2Wr7n4DZSRyjmi7C25WcaHqzqFLW9J0rjuhihpmNGpa/wRmoZ99xazxiBKJc5tY" +
            "RmHP7dWaBdALDMSLlSKCTgByOQ1w2+a9Kf5h3xgGLuyGd5B/m84kczlFZLZuBZuqxJ5BwwLJW3ZYyyZM5hOVhSlvvhxtb2j3" +
            "UN8kSeoVnowyIj+vZMBI+oh1Y/sA7sC3wy4qXdsG77TM8YUQGwJSNRNm63g/pQKcTTq/qLFEMahmFjN8HayeBt8Hw+e9IzPY" +
            "VWA3OO0IfMYoS3SWw+PA+W8taba3e5iT8TCYwoHrHILWDFqyjBwKwXihxZuG9cr4SdOYFEd1Gs/QyaoiuN3wthuuAVqJbUrF" +
            "I2GlWcAJ6gfQEBPwsiwy5JaSgN+xyFUS96Bk0i63hpllWXCKSlBt3S6+bjUf5jECLdgj+4USRFfmy4irM+P0nQI7D0XbHaHc" +
            "2q2L4BtZEUIk7hMAsP53T3BFDzebYtkNFHb06qTZ3wIZXHI5ljZZNfxFsJLWh0q32KGPG7u/9pRq1oc6hbGy0H5efrhvRGkU" +
            "YZ08jPLIWrWBjjzC9jBTGiTQ3bvuhBiv7MyvBM7ZStbzZjFB8GtCJu0ieEFhojLDGr5cbjlzBn0XaIQPMX0UcyEbXgWzd/HQ" +
            "kT2th4gqqvBbqEwYr93usFpMGZv2xdKv2mIS489S8h8dRgeVkqencdQGBu45PO+hPj7iFjlLA6GizwsRoIwdJ6YiXYv5Wsqn" +
            "9h1J/xsdwXS6KM/hy3kA0BqE4sVFvRDSU38J0XV0B25j4azFE5gRPS+qqcwrD9s7Anjiq/aGxu+SauXhml5ipL0SWJMEQc+y" +
            "wACjX13yQ6k2jJxqGRmAj4T2uO77764EGfBS+4nxuoubdk8MPvxE5XhyrH3Nl/LLg5ierIc2W4eFRXT5+aOHb9IQr0SGZoi3" +
            "EHEKZLwhUZHBFPyMeLOfOggNL6lYyZeRTTWDrl8QyAdkZifm1KP7jqAPNxoF8Rd1U75xZPy4h4xr6rd95nHtrMbiJ63tv8sx" +
            "bIvktXqafL7tNpORUKhDWk9qGS98YeV8Km6iFKf2U7XAFrKZTfxpx4Mmb9oejErRnGKCCkMbiRhMQh+g3XzfxStZ1afLKtgk" +
            "JkGKOUGcEnevynh6BYmkaTUAyabEvO7ZcMmF5G7nvMUESrIHRwA43jnsGWszMQkxiAdji1B1T9ZTGPTjUb2fgRAiq4bgeRM+" +
            "WF+vpa6ooK7J2Y7lGQtPyRoaC2RQ0xmsJj4u1D+ebtNeZWmMxQ+acpJFx0fa7iJfpVvNXin1b8xsXR7CNWZgED6clabQGQAI" +
            "Vo2Z413uKhk08EY9Hl+GdKF8jppG+VsRO7bcFtVAYFzyBI3WMfCWDmtich+BDIkk8g2RNQ7U8/L/gE3W9OslkVmgZJPlfzqZ" +
            "lwhWDNi79hJ3+uOFDc1ks+m/9YBNK1585esDeQgH3dO9RNxfm/T6pgIRsAMKKKaqMmAJJm0iRjBu7Ia4IJBje/5iGAEh8xHR" +
            "9h+GVsA3Q/Qv2AQyLBe04b1wyROi4uyyNHqC3DlGMqSwAXs63x10eJM3U9/y6wXqwNf9Onq9Eu7H5RBaCKESOW9gFn4RTlbR" +
            "K9xDdO1STvT9qLk9ntPDYtzpccz1+bf7EYlClwVb4j6jbysR7VTYwwqoAusRkRueyWqt2/72bsytIT95rHlpSnryQxq81Utf" +
            "TfjsrY0hhjSTdNfunBzhFRGyz82QU+lQcstx0bbJ5lszKo0Z+rhMdutI0gEEfORGg7ISCE1F2NCHH03TL75xAn5Qok1ecwpx" +
            "B39wIoDcKvioF4/1UVy9AKY5Vz/CKYhBCXl8VAAU8Plu9tQj3PhyaSZCBVWLoIFdTxgAa8yA+nx0zwKJ2Ox0vpUkLa1BWG/D" +
            "f+E5RxBnoS1yr0YceQUrM9WU/QMcAhgHQuOFjnX7fsTNQtt/++71q1hbJgwCpA6MZKqR/fX5iMds1k8Tzr7bEWENbwc7Lnv2" +
            "2L3bqaZv9hPwUX8DaRqDjYT1j7qEHrji3gQuH2sBxa/prJOlhOPW4qCagMOm7bwrJDKWxJxyL42MvejrAnbQLfyJ6p48ql3V" +
            "x48JTnAtojZAZTb+rF75uzvTNC3wYsSbTpl2z50/XQlUDMJwdzSruXh0hffkEo6Ep9IGfJsBj+ZR/aLT3KVEiiyLGDCUO/LW" +
            "nkkrzozvlhzinHIFi6AA0gBJ7EbyzMXy8Xs75+eBpGvL5b/MSfLoxoyYiT9VSqyFfdM4DL/mim7hjT26ZAL3gyDMSSX82nIk" +
            "m0edGKDfjRswD04hZzIVYQ5LdQeh5fQ7o/3fqfJbJ3CnnOtlVako0rffPQxXxRg8CAeR26dmWBJWOnDlpa8QZ21nBHNhPS2m" +
            "cBymAvqbTEPXrFV144chvh0T0hIILsQYXXiMMdCdiCrFd9QdiPK7FaSQlYWDJ/s14WJcezsRyZS6SX4SvvjLg2lhDe67/WL/" +
            "UtdjyEGO/2aNkVKm/Z+Ite0iQ1N7QCpNQaNAPC1k6Cxj8j7tM24UuStYSgdu+yeVnE6kdzXb4WMiJ7pmbuek7zp2T1lIrQCZ" +
            "kusKPtcS/9uy9Bkww9pVyWawvVsgbtaO7Neyl27wbk4NA1XaBizvKmzxhyARfjGAu5EeCN3quOK81miQFTM28Xi3wV6hMEUR" +
            "uuKkXkKgZv43LaAWZ04gSA+jXLSbdWRBSCDpXzh19CgmYPuTtLyvt/CcG4va49Cwx4E8q2pd3tZvmIIyz+FzrIpbUzScbsHL" +
            "o+R1Ovtp1zt0NmajCNtzoyspfkMJDkv2LAt4i5n9qQo0pLmf6zS7bBIlqGql0N5+9dVjfeDLC4Ow0x50IvBZ9JoMwa/EaxrL" +
            "U6/8NaX6x4DX0DIf3zbNKE5P8x1zkGPDEd0iwDOE6mA5+0VELxbnSIfgtsSzChLw2G+Nm9ar+nlaTlVGhnSfzEP9LF3fmmL1" +
            "Raq3UKK++axoXu/JQxck/lDcBr0GBszxn4lAUE2yTk2/qz93BrtLyuhtGE/IUGhzqEVweu6DjrxgOGa27tC548uQcq/dpMxbV" +
            "WWUD5hdBcE2+4sG4RfE8pusiBy4WCC8NtQSbAsjzhWaKV0Rtio1Y+tBuEmex70xYynQywGXuPcDF/Sr+KncPcwMJK08ReCjE" +
            "itVDpwYhBm+FpioO2N6RK7VC37/EDXIn3idsyg6IChCbGZwozZQfUqIWurqfHUmyNaY+SVGCZjOwGbh+NEaAQouurpwOwjFD" +
            "KnGmQpXF1+YVdyy3MfAslknZbq72XlRYB0jm2uWLHPRaQe4ahjYEkJ4RbtSnUB3jvBrLnyI49paEaWOS1rFVN5mcJVKfNht9" +
            "ewMkZaSffDRpTj6NQhzCx8rOljLw6Y+XxKNGzJzHwPoMXD+9lEyH6S0rX4QZMvYi90pm+9ikWybs+x+IA7KxgXODZj29mE0ZRB" +
            "K2SHAFy39PoXuK3lkyAKWVDXYqlFmLt6/rXYYZ48g2Ec/2AZkHal5lrJImqvpBGTgv9hFD+7QFXlpFW8MrBBQl+qNo35kX6/" +
            "6HDFDNv4MfgloOO6u205arV0DppMMTgk8qYG7e5nMJEfAfukxwSVrWG8D/Wpe6u3E8aReER5a35VA8040uesqOWazyX08o9u" +
            "IM9LnCdudLpHfuNw3KQSo4ah1S/hrtyfgkU3kwL9918yFUENZ6341xhSNo5vu8H0H0ph/OcH8ws29H5CPk354Cjr60wkfWSw" +
            "v5AXNcHB2VIQr72Pps8NExzq8CAjVGF48DO2YM8qiCWKNa63bqmlOYLuNFN0L1FDue0Up19LHTDQDMGiYg7+I9QmnM6LG5PU" +
            "0HtPqvla7iQH/0oNbKqcKUO9XJwJJBcXi4KZ4S0n+AyaGTAqa3S3ijZHWQkY651hCzwXcONEsbESeISIIqKO9WlGs6cq7biC" +
            "sGSXf3d43ubSBu3z+TN3mBhPkBdHUAzHeiOeKCC6wOKvkASYW4E3RR3O9K095AwtZDhfI1NB54eyzttwGPyKWm/YoSnDB2XL" +
            "eOZiMvVyHpkRG1ysPAodN4naTxWXjwPP6QUNEqCFAoo2R1x1HF+eXdECylehL951W2i9tl4+6ezLwm7DK/xE6x6xP9lAmI/S" +
            "FHlpSI54DtW/Je3HFWUKhI/E0QPo17wYBucTocAwpmI96SQSI9sx1ErTCt9Z7OJN2GQeyqTIlAT0dvlUhs8QWhL41eGfFqZ1" +
            "3VVrSBK0KOyN9GG03h4IkqfgsQk2YW8V6bqXURacTckOoEPG3aPXaLA1ufwiZN81l4fCZRD69C98EtfH2FD/pFFKhTxR24Fu" +
            "lUUUmF4sq1EC4Mlc4ttXzA6ES6zrNHDrJH7umyA1pzEgfBUeGt4KYBSghcimXTZZ9Bo+mD1VX2DigObmJefGMCn5cSZqvYq2" +
            "vzv2Kw+W7fc/RA5VOS5pusgPy9BehD3xJYVf4MrYPm4/I9n4Qwjx6ibJ4YYxLmTTHf54D5mfciTvw9RGfp07LUoeUjqeVRdQ" +
            "IobVPfhG0IF/rv95lUlQ2Jd+xQRLqZnkd9t2Zm1MBZZuftWQC8zzA89nIP4YGzoeqS8Wa90w1Qd/R3J+68zYQABQSXyulzSU" +
            "E+91b794XeZ0oyXvYd6U/po3knlOWBR95fAx5FhrDANAbBDt3v5t7DFCSxjrO3pkI5hxZGL3oUwLXwrGu7BUN8+1OQC1iQkz" +
            "PKY+AnU2H23kvmeTkd9+3jKXZmQQQ293IGGeV4pvCmk2ZpoXA/Nh5nzj7gJeW8yT5+XO/oume7e7AgMVZhzLWm65vqg9tS8C" +
            "PhO/LPy57wCYvK6cb74pF9wczPL33VohAc7x2YGbUMVP+Snbo1nekU8/gc0jm6PIeqaOhHPd7F2uqQh/wh8SFDVp5bGqJhUG" +
            "jjLb4dvNeSdt0tosFBRbjllWWEZZho4IEq4JrNdm2IDhyGF5QCRTl/KMB6toqpPsqV9p3CGntRYjt4FvZGke4cDvVmdUQXpP" +
            "42X84kF3+KdhzN3fvjL35AMadY8cueV27hqPyK5lBOb6SNMnogY93nEX9syhz9YD5tkJyKKhMWaFhjam9tSS6AZJnylqi6GI" +
            "FEvgdJ2iWmDjneZ6PzgbewLEVY2sPEB+b71D2DtBO8aekdOuYZWtE4l3cfSzewwi2U0+V+Ke5OVF+RY4dC8g7IsnOA3fnemJ" +
            "wF/CRMGd4Vf8bOC7d5x8tzFgP6QguZfJmL3dQ/mkQzF/ooookQa0Qgy9F09HQGFPWKp6eO1Aozq0xkmBKSyOkF286US/UcI/" +
            "FjBR9Mk8Hb9QSL+cpfp+AD+4d2wdgf6LCUnvsdgIdyM9DH/1jfKBb1JNqqxSzaraU+RO7O4qqKiD64D3fOuOaGe8LO7jVde0" +
            "ksneqx/jl0LTLdQBotWCz9Ujb38AmTo104Cy2C6CL38KtqzrdY9UWKuPEoNjtdN7yT03JGu3Xao/Vz+IOVjWAjFCIFIzL0CX" +
            "0jeTDSiPcjbcopIiGi4/z2I28q2oZpG9mZgz9b006jhol4BEZzA+mJ9k0bBiddl8UlSDJrBDVqxqxXhZB0QMrhKYeSQUjR1r" +
            "t9dENH31FMZvx+tOlPNSJeUT5ivcSiT2ACE3CBQIrOhKknhDaZAcXgGLnf4tKEQA04rdykO0rRg+IQiDtGuGWayP2pu8PnRs" +
            "10XVqkMOJhe12B4+vebjWhfjmNODVM/q2QPjPeHWvRsf3E3+sPYzA/19Tv6q/RL+3vd00OCkDqN1TNYJ+hqe7MQvmCloYVlM" +
            "ujG98I2KzbZEPHhHDnX47RhENsB+yRnsLO8Q9/z7RLE8zg2Beeryf78l72nVcARULBnNzQxsa9FOZc7LWU0icHplKDqDwYMd" +
            "Jyvgcw6TizO0KOh6mLcumwVHJC6o86YJfWHMy8lygMkJgEmP3apeLA4n7p7PclO0wU3068ty7+a41IhodU2vT2aX0gEOBAJc" +
            "62D8BaH46GLAMi0Yr1ZMaNZ7dKFiLDMhqI770DuHzSLgiKLhtppeeFDrVHGMM8UWG4PwVR9ffpCZVmCMyugy6UW8BNRbg4zI" +
            "vwLzwLaKAY5vkDmSigKxDCYabXLNPD03VQ00+oIEoGznJq6yuJZimIbIrB8FXsKK5nDWBaJGNogOSu2tRO6trIqWUYWJN/Dq" +
            "SOFn7wfBrwOX7b6V/FBXPKVhLbNdB8RbOuy3mlLe4uS2qVeKPCI/XdRYdUkj3KMihjzgFjFlGFw7uDJnqectjPMOJxlDA6I7" +
            "NiRZmuYN5oYdtfawXXZqsADS2Olm/5CHiErG2H9IFwru7KYZj9tw69Yt+xRuIfxX7ECtP1XgP++goZJH08WrwCgGf0XKcs1n" +
            "EIWxBJs1X20xjOM+l5SkCNIt9u1BgcjuVuUp1/SItCIhVKCkBWN9SniTEoz8rkMsuQa3JdbcIQ8N5LSJsewgggulH0NT+2zk" +
            "o9t8SD2yKK9R5bCpWC96w01FXeuJq3LKkcrl5TjVl8JPnoCkq4JHUKn51SZewwmxRxUWCSTL4GiAB2CpnLWJatKZenTzMptm" +
            "U0vMkSDZqB0kKr5l+9ix+giTtz/JtgT07yHH2GZiZVQlQF4WAvKb579Bz0l5kNlaeSNjEoKX2FpOEZBZCmnhXO1U4c2OMiol" +
            "YTFP0Jwi5W/QeW9HfeNdMSs5jTrEUL40jryiwbohl2xCTgVTHMNb8G90DiJJ4osTXiTZsx0NjGRlD3MkUWAtq0P4/K2cTFCv" +
            "ot0coVmDzBPFTNd62ChuWuhC0F098qRBTMOq48VMBQElfsf4Yg7mL5sTCsEfI2wwJJRJaAHvWUP1cGpDOm6F5pVTLUHgaG5y" +
            "A6UWQJTsbRzZgCNnFEogvmmWwVKWNl0hinOZr05Dwvx8EO77xXx056t9PHUfbl0xcSpqkRpqIcNlLlgynnqtcE/Za/Nc+SpX" +
            "nkLQVFNa1YZ5f8vpJyhMUAqDdkoinLwmHhgZKJE5DG6dqWiAbaCfawbmD4R5Ra9gybYn5WYMfwhkU5KAvCdRMoFjTfr2/9hy" +
            "4Wm2DlDpmqSdJtyqdnKv0c5hgTn3+Rmi/ODlx5TWubBSLQRuTDIpr4m/hAm3NZ0g54u1J6uSqBXpBzOdGpB7En95K15lZ48q" +
            "TPZKm3HaMM1nTy6ZOr/+DUcfi7b9UDxRsvUSy0Cc9WhedJtjTh0Fb06PKZqeQrMu6waQ/4ev05LYV5VBQkPuFBgty4HHRy9f" +
            "MJ3K9il3dXNSQh/TDyVB4jebY6ipbO7cB0xJHwrDNLoXqROHcjAnAT5goXg8fyRwCu/ndumkLC0Q7e9pbHtWwTfWQvHl8Rc5" +
            "B6PlVyPHiwESMIF0xhPYK4Lq61QJDTz7eMyXj1TP4xmS5GxkqhVEJmlYuShU3NqWfXgyxwloF+1uGJ/rakayEI4QKh1SBWA+" +
            "IhafypX4LcIf6LTjo5pU4D2tyPbNuFkgTmBTN6ZX0T203g6thI1CzD+AZgV2bOxMefJq1tdb6XwkJUPUleLAi9eeJg4NlYY+" +
            "Qz8WWlQHOtCI8ym7NelPOckn4rou04HYBEBdecZoS1l79hAzx57zraKC00uBK3Vv8sxWIL8Ecu9QF3G4senXq1eQ9GtQw7Ml" +
            "+SQYmp00KDOuGzYMWhouluzjJLk/ZjeBI7+NBi2ra51cXwNivTm0EmcwG2wkOaYr51FPMK3t8u2VeRCJVz1K7LZ0yr9xgwF8" +
            "I8iDlF8iSpZTWEOVSn33bf1dmiAwjcj7dk0Cv5XHXIeaXXxOimgS55CIqaDwMbC56d9RmY4nFmP5w+XIgyJZNlWgyPxTTk02J" +
            "A60/pzUpNIg/inMp2lj39RGO5ALQUsaSfhaDIfK8bguiwbqYirlDhCATf68JayS8kgNKa5yw5plFpQpmi6i666lzsiZP3Egl" +
            "I2mPTrCwqHLbAHT3og5pdcId7058sSgZOkIRSOegLzxXjUVDHyoPIfKOq50qS9cMqffYoWgc8J9my8JNIX8mXQbGMYla2Eft" +
            "gVebkN3ShqMgosP7RFjfqBM8yg+Acqd499XybBrbEPVrO7fw4vm0cjK3iG6apt2tWyQRQySOX2R9Ld+rak0Chn3pXiiWU2Z1" +
            "OvEKQqJ6yiBR3JChfu6+ybZ9/fetguWt8ML3CMPKwfRpkqdrmcqft+paqSGQlFww63coUzH7jbOBtW55GrQJyxFLmp1QGOMc" +
            "FVFA4XqwQEBMC8Xiz0zJITkCsj33Hq+KXlHPuWxM9auzyZKnyiECgo8fzdq82phH5AHzhgFAI69fyDSkYyPni261EelSLBKY" +
            "kPPOOGkzxWl3f+W5zXyKNuLIoJiB+KtKMPNSw21KSQlMOp9giZFTUz9NTbpWF62tbaZaWxL+GbjuMS49ezP3ZHSKaP3sGASK" +
            "s6qjg0y5TVo83Upkf+E9MO6yeiILWm2rgtC/yFfnbaJzmfK1qJaLI5yKUTaDQfM067/50aydGg93WWN2XOT1URuHWac1PGdE" +
            "noqlnuDfacaI4u0x7QWLfIh+MzTwkL6Lkba4HFWvww0xYTrOy0WsYlascjMWF/veOUB8HJG/08QC05F4/wnXzXjZIKTzLbw1" +
            "OF87PctzOMx2hpIN3QZWg6Th/42N/SQmuvEC3ecv165844s7kuPaF2lmWEjup/1K/oYNPgVWtWlarsG/DdtwO+TcFGo2WmFS" +
            "UkDqZV3nV2wHlUOjzz117hR7schNIdJkaMSpcXdbLAmZa2j14pYg426Zo+i8QNcjCEa75zq98u0nV/oQiikfNnF+kBNjOC8+" +
            "YASw47V7cBAHHbk6DkpZTnlmly0otzkI9EL0cKcq3c6U9vZFkOfA9ZnP2JOWtj/52J4jEegnsLSGHvHNpld4Qpts7wzydgxF" +
            "QQ02gHS1YrSXqCKmd+pkIS11eOaSByzxYkj6HDgQF4wgwbykT7ObCosrxDVJRx231IBgAkrRpD/2NMUKi0fg8ZCanZtJ5GrG" +
            "rZB82wWOS3WCaNzEkRGZRvP5EuhpAW+vdBAfwzWKfNU5xQn2fhkdzpNKus0DmMXFGPTDaZ7mW4mKsBVbr8Zy693K8combnE" +
            "ehXEv0vvifbKnePKQLel+s2sRWE2z41v/z1kd8iiY+ZuPAMlErKo+S+aXQV9x71+j0qgVQBOu99snBuq3/2hmq3BEimD5Di" +
            "NzQ+QPPulcfHaAb8OAcv9CUWYMVOIaxtgNNdV38uooxjP9+uUtNAUNgguni5f615IQx1rHO5aV6RwbH+R5bpRdBxkMl4xRgC" +
            "6CG7QHEAfslURkTrWjiIBAoKaPAdBm+REj2FHqfbjTxTqUMoF2DNP8uq+jqgxP2+v9KvaXF65CHVEnbI8fi3czI9QE16e529" +
            "g7BwbsdgFReYyOiKgEA5HxRLcGs6R0E8aqXXgjLHSOtlFbFhSsTiewqCDD1/3vdYPrRKvo5mreTBibjdKE1jJyi6dSuSCz/b" +
            "oxGZ6QhVQkxmlepxnc3OPLgPe5r/txeLNuloQwSSC9bMg/m/XY0VskRI8n/S5tElkBp82E3hQy4VcB84XXXYj2HdOd98qKEk" +
            "QVdrNcTsOZWcdwvrcJnmK1Yc72vbTT3Zmo+khkTaEHBiBRogvxz0XftMO765GqpjkxNzFCubIE9RrUk2jiB57tH5IfjNA1Id" +
            "k3cARkamVUPmq9OhIDgxy9nJZHAIoN6rvqQP9Z64i05S/tVRoAK2batYNfvxtSDc10CpUf47eRxHj8a7sKtnQ+vv8oIyzFVw" +
            "kbYqsGr+hsTKpmEPxGI+IT6vlswdY78yJC47u2kB3uHTcHP2ZJGR1XGxZVF63L6PjikJBXtlXMEa1KnLUtKP60MXC2h3SX5u" +
            "8RuLMVX4V9EqJdIpaUCdKYyKU5oN4As3xJ4qixrXHVGa9GmXr7n7U11J+ZxIZYofrwPUryBHHoxp2kDJSeIMHKbkFBoqTwHf" +
            "35l6c0FbpIgT6cCC2JToCoogVHfbRpwTcv3FJ0HPqndSa/Sq12lGTajHBlj55sk2mT89W2lJPtdeJYei+CZHDDLT7k/NW0rhR" +
            "g4TCNMmyfPUu/44kiNMSxx9k3dmD8KhhxdLfzAM3qDwZB8FsqNRzC1IPfpGmJWX1BcxCRCEzBrGsC3cQ9/oqAg05zYnkaepg" +
            "WCC/AC0x0r5T9I2ed5pBBPlHmFvIKE+VAkQ1Je4Tgzihir95/qURxCkZ9DXhqYjCB1i12PsF6mMqoPEFpsbYePcTGA5aBzBhx" +
            "AZ3nmDh0KEhhVmVKecMA8W8RlzCbNvdghhQJXPM+pQAfhduJkqeivrpEbqsI/00dmwnhECnkdjEkWAdVKNDc0aHegEYLXZu/" +
            "TB0wH3WXT3BEwxmKWPpJjJnjsKwQJMkRpsV0ft9Nv1i0xobm8mNQ4daqRHzZw1eGUiN2IsP+0dChKBfAKSpu46o9i0bHVD1nC" +
            "lj+/a/GOAe6kecFlhuNPpynnc+/zUmYZJ3zi6TwVHlV+bQNKUfKspZyALhjj6BEWjdkwWpHCzXr0crNIqIyjue5ccHrdkRud6" +
            "ne0sZHCpu60slh/VnkFP3NiyHEVG/lpz7HFNoCEzFvu4ReuEwkzdsN3ys7A7HDhelL3D2avMDOjxAYk8A96HqJ1D5diE8fWT" +
            "usjLlOkmaWFQevKPmhS+nT6vpJ61ysJu7BvBY6lsSVLIy1askMjAfML7MCRSWwL\r\n")]
        public string cypherInfo {
            get {
                return ((string)(this["cypherInfo"]));
            }
            set {
                this["cypherInfo"] = value;
            }
        }
    }
}
