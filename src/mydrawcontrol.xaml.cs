using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace mn2
{
    public partial class MyDrawControl : UserControl
    {
        public MyDrawControl()
        {
            InitializeComponent();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            // рисуем область отображения графика
            Pen Pn = new Pen(Brushes.Gray, 1);
            int LeftInd = 70;
            double top_offset = 10, left_offset = 10, right_offset = ActualWidth - 10, bottom_offset = ActualHeight-10;
            // область меньше рамки графика (например, нулевой размер при разметке): рисовать нечего
            if (right_offset - left_offset - LeftInd < 0 || bottom_offset - top_offset < 0) return;
            drawingContext.DrawRectangle(Brushes.Transparent, Pn, new Rect(left_offset + LeftInd - 10, top_offset, right_offset - left_offset - LeftInd, bottom_offset - top_offset));
            // выясняем максимальное и минимальное значения
            double MaxVal = 200; double MinVal = 200;
            int StCnt = 10;
            bool ValFnd = false;
            for (int i = 0; i < StCnt; i++)
            {
                if (PrgEdit.curr_prg_struct[i].prg_step_type != 0)
                {
                    if ((PrgEdit.curr_prg_struct[i].prg_step_type == 1) || (PrgEdit.curr_prg_struct[i].prg_step_type == 2) ||
                        (PrgEdit.curr_prg_struct[i].prg_step_type == 3) || (PrgEdit.curr_prg_struct[i].prg_step_type == 6) ||
                        (PrgEdit.curr_prg_struct[i].prg_step_type == 5))
                    {
                        if (PrgEdit.curr_prg_struct[i].prg_sp > MaxVal)  MaxVal = PrgEdit.curr_prg_struct[i].prg_sp;
                        if (PrgEdit.curr_prg_struct[i].prg_sp < MinVal) MinVal = PrgEdit.curr_prg_struct[i].prg_sp;
                    }
                    ValFnd = true;
                }
            }
            // если программа отсутствует, ничего рисовать не будем
            if (ValFnd==false) return;
            // если максимуму и минимуму присвоены одинаковые значения
            if (MaxVal == MinVal)
            {
                MaxVal += 200;
                MinVal -= 200;
            }
            // расширяем область
            else
            {
                MaxVal += 200; 
                MinVal -= 200;
            }

            // выясняем максимальные размеры по горизонтали
            double x_curr_val = 0;
            // шаги пошагового таймлага рисуются по 40 точек сверх времени программы
            double step_lag_width = 0;
            int prev_flex=200, flex_ind=1;
            for (int i = 0; i < StCnt; i++)
            {
                // если это пауза	
                if (PrgEdit.curr_prg_struct[i].prg_step_type == 1)
                {
                    x_curr_val += PrgEdit.curr_prg_struct[i].prg_hold_time;
                }
                // если это таймлаг с увеличением
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 2)
                {
                    if (prev_flex > PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        
                    }
                    else
                    {
                        // если продолжительность нагрева равна нулю, то x_curr_val увеличивается на 0
                        double y;
                        y = PrgEdit.curr_prg_struct[i].prg_sp - prev_flex;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) y = 0;
                        else y *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        x_curr_val += y;
                    }
                }
                // если это таймлаг с уменьшением
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 3)
                {
                    if (prev_flex <PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        
                    }
                    // значение уменьшается
                    else
                    {
                        // если продолжительность нагрева равна нулю, то x_curr_val увеличивается на 0
                        double y;
                        y = prev_flex- PrgEdit.curr_prg_struct[i].prg_sp ;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) y = 0;
                        else y *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        x_curr_val += y;
                    }
                }
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 6)
                {
                    if (prev_flex < PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        // если продолжительность нагрева равна нулю, то x_curr_val увеличивается на 0
                        double y;
                        y = PrgEdit.curr_prg_struct[i].prg_sp - prev_flex;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) y = 0;
                        else y *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        x_curr_val += y;
                    }
                    else
                    {
                        // если продолжительность нагрева равна нулю, то x_curr_val увеличивается на 0
                        double y;
                       y= prev_flex - PrgEdit.curr_prg_struct[i].prg_sp;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) y = 0;
                        else y *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        x_curr_val += y;
                    }
                }
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 4) step_lag_width += 40;
                // базовая уставка - уставка последнего шага, у которого она есть (не переход и не стоп)
                flex_ind = PrgEdit.curr_prg_struct[i].prg_step_type;
                if ((flex_ind == 1) || (flex_ind == 2) || (flex_ind == 3)|| (flex_ind == 6) || (flex_ind==5 ))
                {
                    prev_flex = PrgEdit.curr_prg_struct[i].prg_sp;
                }

            }

            // немного расширяем вывод программы по горизонтали
            x_curr_val *= 1.2f;

            // добавляем отступы
            x_curr_val += 10;

            // расчитываем некоторые вспомогательные реквизиты
            // расстояние между метками шкалы по вертикали
            double space_height = (bottom_offset - top_offset) / 10.0;
            // поправка для размещения максимума и минимума на графике
            double ValRatio = (bottom_offset - top_offset) / (MaxVal - MinVal);

            // выводим шкалу
            for (int i = 0; i < 11; i++)
            {
                // элемент шкалы
                FormattedText x_val = new FormattedText(MyCommonFunc.GetDotFormat((float)(MinVal+i*(space_height/ValRatio))/10.0f),
                       System.Globalization.CultureInfo.GetCultureInfo("ru-ru"),
                       System.Windows.FlowDirection.LeftToRight,
                       new Typeface("Verdana"), 12, System.Windows.Media.Brushes.Black);
                drawingContext.DrawText(x_val, new Point(left_offset + 55 - x_val.Width, bottom_offset-(space_height*i+1f) - 6));
            }

            // Рисуем граф
            // откуда начинаем рисовать граф
            double x_start_val = 0;
            // коэффициент Поправка для размещения максимума и минимума на графике для оси ординат
            double x_ratio= Math.Max(0, right_offset - (left_offset + LeftInd) - step_lag_width)/(x_curr_val- x_start_val);

            // определяем с чего начать рисовать линию
            double prev_x_curr_val, prev_y_curr_val;
            Pen Pn1 = new Pen(Brushes.SkyBlue, 2);
            prev_x_curr_val = 0; prev_flex = 200; prev_y_curr_val = (prev_flex - MinVal) * ValRatio;
            flex_ind = 1;
            for (int i = 0; i < StCnt; i++)
            {
                // рисуем участок стабилизации
                if (PrgEdit.curr_prg_struct[i].prg_step_type == 1)
                {
                    double y1 = x_ratio * PrgEdit.curr_prg_struct[i].prg_hold_time;
                    double x1 = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                    // делаем пунктирную линию
                    if (i > 0)
                    {
                        Pen Pn2 = new Pen(Brushes.Green, 2);
                        Pn2.DashStyle = DashStyles.Dot;
                        drawingContext.DrawLine(Pn2, new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - x1));
                    }
                    drawingContext.DrawLine(new Pen(Brushes.Green, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - x1-1), new Point(left_offset + LeftInd + prev_x_curr_val + y1, bottom_offset - x1-1));
                    // задаем размер прямоугольнику

                    prev_y_curr_val = x1;
                    if (i == PrgEdit.curr_step)
                    {
                        drawingContext.DrawRectangle(Brushes.Transparent, Pn1,
                            new Rect(left_offset + LeftInd + prev_x_curr_val - 9, bottom_offset - x1 - 1 - 9, 
                            (left_offset + LeftInd + prev_x_curr_val + 9 + y1)-(left_offset + LeftInd + prev_x_curr_val - 9),
                            (bottom_offset - x1 - 1 + 9) - (bottom_offset - x1 - 1 - 9)));
                    }
                    prev_x_curr_val += y1;
                }
                // таймлаг, то есть изменение температуры во времени
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 2)
                {
                    double dif_temp = 0;
                    double y1 = 0;
                    double x1 = 0;
                    double x2 = 0;
                    // если температура уменьшается
                    if (prev_flex > PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        dif_temp = 2;
                        y1 = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // делаем вертикальную пунктирную линию
                        Pen Pn2 = new Pen(Brushes.Red, 2);
                        Pn2.DashStyle = DashStyles.Dot;
                        drawingContext.DrawLine(Pn2, new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - y1-1));
                        x1 = prev_y_curr_val;
                        x2 = y1;
                    }
                    // если температура увеличивается
                    else
                    {
                        dif_temp = (PrgEdit.curr_prg_struct[i].prg_sp - prev_flex);
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) dif_temp = 0;
                        else dif_temp *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        dif_temp *= x_ratio;
                        y1 = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // рисуем линию
                        drawingContext.DrawLine(new Pen(Brushes.Red, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val + dif_temp, bottom_offset - y1-1));
                        x1 = y1;
                        x2 = prev_y_curr_val;

                    }
                    prev_y_curr_val = y1;

                    if (i == PrgEdit.curr_step)
                    {
                        double sec_x_curr_val = left_offset + LeftInd + prev_x_curr_val - 9;
                        double sec_y_curr_val = (bottom_offset - x1 - 1 - 9);
                        double xx_curr_val = left_offset + LeftInd + prev_x_curr_val + 9 + dif_temp;
                        double yy_curr_val = (bottom_offset - x2 - 1 + 9);
                        drawingContext.DrawRectangle(Brushes.Transparent, Pn1, new Rect(sec_x_curr_val, sec_y_curr_val, Math.Abs(xx_curr_val - sec_x_curr_val), Math.Abs(yy_curr_val - sec_y_curr_val)));
                    }
                    prev_x_curr_val += dif_temp;
                }
                // таймлаг, то есть изменение температуры во времени
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 3)
                {
                    double dif_temp = 0;
                    double y1 = 0;
                    double x1 = 0;
                    double x2 = 0;
                    // если температура увеличивается
                    if (prev_flex < PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        dif_temp = 2;
                        y1 = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // делаем вертикальную пунктирную линию
                        Pen Pn2 = new Pen(Brushes.Blue, 2);
                        Pn2.DashStyle = DashStyles.Dot;
                        drawingContext.DrawLine(Pn2, new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - y1-1));
                        x2 = prev_y_curr_val;
                        x1 = y1;
                    }
                    // если температура уменьшается
                    else
                    {
                        dif_temp = (prev_flex - PrgEdit.curr_prg_struct[i].prg_sp);
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) dif_temp = 0;
                        else dif_temp *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        dif_temp *= x_ratio;
                        y1 = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // рисуем линию
                        drawingContext.DrawLine(new Pen(Brushes.Blue, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val + dif_temp, bottom_offset - y1-1));
                        x1 = prev_y_curr_val;
                        x2 = y1;
                    }

                    prev_y_curr_val = y1;

                    if (i == PrgEdit.curr_step)
                    {
                        double sec_x_curr_val = left_offset + LeftInd + prev_x_curr_val - 9;
                        double sec_y_curr_val = (bottom_offset - x1 - 1 - 9);
                        double xx_curr_val = left_offset + LeftInd + prev_x_curr_val + 9 + dif_temp;
                        double yy_curr_val = (bottom_offset - x2 - 1 + 9);
                        drawingContext.DrawRectangle(Brushes.Transparent, Pn1, new Rect(sec_x_curr_val, sec_y_curr_val, Math.Abs(xx_curr_val - sec_x_curr_val), Math.Abs(yy_curr_val - sec_y_curr_val)));
                    }
                    prev_x_curr_val += dif_temp;
                }
                // таймлаг, то есть изменение температуры во времени
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 6)
                {
                    double dif_temp = 0;
                    double y1 = 0;
                    double x1 = 0;
                    double x2 = 0;
                    // если температура увеличивается
                    if (PrgEdit.curr_prg_struct[i].prg_sp >prev_flex)
                    {
                        dif_temp = PrgEdit.curr_prg_struct[i].prg_sp - prev_flex;
                       if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) dif_temp = 0;
                        else dif_temp *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        dif_temp *= x_ratio;
                        y1 = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // рисуем линию
                        drawingContext.DrawLine(new Pen(Brushes.Violet, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val + dif_temp, bottom_offset - y1-1));
                        x2 = prev_y_curr_val;
                        x1 = y1;
                    }
                    // если температура уменьшается
                    else
                    {
                        dif_temp = prev_flex- PrgEdit.curr_prg_struct[i].prg_sp;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) dif_temp = 0;
                        else dif_temp *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        dif_temp *= x_ratio;
                        y1 = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // рисуем линию
                        drawingContext.DrawLine(new Pen(Brushes.Violet, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val + dif_temp, bottom_offset - y1-1));
                        x2 = y1;
                        x1 = prev_y_curr_val;

                    }

                    prev_y_curr_val = y1;

                    if (i == PrgEdit.curr_step)
                    {
                        double sec_x_curr_val = left_offset + LeftInd + prev_x_curr_val - 9;
                        double sec_y_curr_val = (bottom_offset - x1 - 1 - 9);
                        double xx_curr_val = left_offset + LeftInd + prev_x_curr_val + 9 + dif_temp;
                        double yy_curr_val = (bottom_offset - x2 - 1 + 9);
                        drawingContext.DrawRectangle(Brushes.Transparent, Pn1, new Rect(sec_x_curr_val, sec_y_curr_val, Math.Abs(xx_curr_val - sec_x_curr_val), Math.Abs(yy_curr_val - sec_y_curr_val)));
                    }
                    prev_x_curr_val += dif_temp;
                }
                // пошаговый таймлаг
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 4)
                {
                    // приставка
                    double dif_temp = 40;
                    
                    drawingContext.DrawLine(new Pen(Brushes.Bisque, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val), new Point(left_offset + LeftInd + prev_x_curr_val + dif_temp, bottom_offset - prev_y_curr_val));

                    // круг
                    drawingContext.DrawEllipse(Brushes.Green, new Pen(Brushes.LawnGreen, 2), new Point(left_offset + LeftInd + prev_x_curr_val + dif_temp, bottom_offset - prev_y_curr_val), 12, 12);
                    // вводим число
                    FormattedText st_num = new FormattedText((PrgEdit.curr_prg_struct[i].prg_hold_time + 1).ToString(),
                    System.Globalization.CultureInfo.GetCultureInfo("ru-ru"),
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface("Verdana"), 12, System.Windows.Media.Brushes.Yellow);
                    drawingContext.DrawText(st_num, new Point(left_offset + LeftInd + prev_x_curr_val + dif_temp - st_num.Width / 2.0, bottom_offset - prev_y_curr_val - st_num.Height / 2.0));

                    if (i == PrgEdit.curr_step)
                    {
                        // цифры от граница прямоугольника
                        double nearest_to_yaxs = 12;
                        double sec_x_curr_val = left_offset + LeftInd + prev_x_curr_val - nearest_to_yaxs + dif_temp;
                        double sec_y_curr_val = bottom_offset - prev_y_curr_val - nearest_to_yaxs;
                       
                        double xx_curr_val = left_offset + LeftInd + prev_x_curr_val + nearest_to_yaxs + dif_temp;
                        double yy_curr_val = bottom_offset - prev_y_curr_val  + nearest_to_yaxs;
                       drawingContext.DrawRectangle(Brushes.Transparent, Pn1, new Rect(sec_x_curr_val, sec_y_curr_val, Math.Abs(xx_curr_val - sec_x_curr_val), Math.Abs(yy_curr_val - sec_y_curr_val)));
                    }

                    // окончание рисования круга

                    prev_x_curr_val += dif_temp;

                }
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 5)
                {
                    prev_y_curr_val = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                }
                // базовая уставка - уставка последнего шага, у которого она есть (не переход и не стоп)
                flex_ind = PrgEdit.curr_prg_struct[i].prg_step_type;
                if ((flex_ind == 1) || (flex_ind == 2) || (flex_ind == 3) || (flex_ind == 6) || (flex_ind == 5))
                {
                    prev_flex = PrgEdit.curr_prg_struct[i].prg_sp;
                }
            }
        }
    }
}
