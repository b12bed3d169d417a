/*
 * Draws the current program from the shared array PrgEdit.curr_prg_struct as a setpoint-over-time
 * chart with a value scale, and outlines the step whose index equals PrgEdit.curr_step. OnRender
 * makes three passes over the first ten steps. The first finds the lowest and highest setpoint for
 * the vertical scale. The second sums the horizontal length so the program fits the width. The
 * third draws each step as a segment that starts where the previous one ended. The two later
 * passes start from a setpoint of 200 and carry the last setpoint forward in prev_sp.
 */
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

        /// <summary>
        /// WPF calls this to render the control; all geometry is recomputed each time from
        /// ActualWidth, ActualHeight and the shared program, and nothing is kept between calls.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            // рисуем область отображения графика
            Pen Pn = new Pen(Brushes.Gray, 1);
            // LeftInd reserves 70 px on the left for the scale labels; the plot origin is at
            // left_offset + LeftInd, and the frame starts 10 px before it, at x = 70.
            int LeftInd = 70;
            // Offsets are 10 px margins, and right and bottom follow the control's current size,
            // so a control narrower than 90 px or shorter than 20 px is left blank by the guard
            // below.
            double top_offset = 10, left_offset = 10, right_offset = ActualWidth - 10, bottom_offset = ActualHeight-10;
            // область меньше рамки графика (например, нулевой размер при разметке): рисовать нечего
            if (right_offset - left_offset - LeftInd < 0 || bottom_offset - top_offset < 0) return;
            // Rect rejects negative sizes, so the guard must come first; with ActualWidth 600 and
            // ActualHeight 300 the frame spans x 70..580 (width 510) and y 10..290 (height 280).
            drawingContext.DrawRectangle(Brushes.Transparent, Pn, new Rect(left_offset + LeftInd - 10, top_offset, right_offset - left_offset - LeftInd, bottom_offset - top_offset));
            // выясняем максимальное и минимальное значения
            double MaxVal = 200; double MinVal = 200;
            // Only the first ten entries of curr_prg_struct are read in every pass, so the array
            // must hold at least ten.
            int StCnt = 10;
            bool ValFnd = false;
            // Type 0 marks an empty slot. Types 1, 2, 3, 5 and 6 carry a setpoint that widens the
            // range. Type 4 has none but still counts as program content, so a program of only
            // type 4 steps is drawn around 200. Min and max start at 200, the later passes'
            // starting setpoint, so 200 is always inside the range.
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
                // Both branches pad the range by 200 on each side, so MaxVal - MinVal is at least
                // 400 and the ValRatio division below cannot divide by zero; setpoints 300 and 900
                // give 0..1100, because 200 is already the minimum.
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
            // prev_sp starts at the same 200 as the drawing pass, so the first ramp is measured
            // from 200.
            int prev_sp=200, step_type=1;
            // Second pass: timed steps add to x_curr_val in program units. Type 4 steps instead
            // reserve a fixed 40 px each in step_lag_width, which is taken off the width before
            // scaling, matching the unscaled 40 px the drawing pass gives them.
            for (int i = 0; i < StCnt; i++)
            {
                // если это пауза	
                if (PrgEdit.curr_prg_struct[i].prg_step_type == 1)
                {
                    // A hold adds its prg_hold_time directly as horizontal length.
                    x_curr_val += PrgEdit.curr_prg_struct[i].prg_hold_time;
                }
                // если это таймлаг с увеличением
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 2)
                {
                    // A type 2 step that goes down adds no length in this pass; the drawing pass
                    // shows it as a vertical jump with a 2 px advance.
                    if (prev_sp > PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        
                    }
                    else
                    {
                        // если продолжительность нагрева равна нулю, то x_curr_val увеличивается на 0
                        double step_len;
                        // Ramp length is the setpoint change times 60 / prg_hold_time: from 200 to
                        // 500 with prg_hold_time 30 gives 300 * 2 = 600 units. A zero
                        // prg_hold_time gives zero length instead of a division by zero.
                        step_len = PrgEdit.curr_prg_struct[i].prg_sp - prev_sp;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) step_len = 0;
                        else step_len *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        x_curr_val += step_len;
                    }
                }
                // если это таймлаг с уменьшением
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 3)
                {
                    if (prev_sp <PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        
                    }
                    // значение уменьшается
                    else
                    {
                        // если продолжительность нагрева равна нулю, то x_curr_val увеличивается на 0
                        double step_len;
                        step_len = prev_sp- PrgEdit.curr_prg_struct[i].prg_sp ;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) step_len = 0;
                        else step_len *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        x_curr_val += step_len;
                    }
                }
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 6)
                {
                    // Type 6 accepts either direction and uses the absolute change, with the same
                    // zero-time rule as types 2 and 3.
                    if (prev_sp < PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        // если продолжительность нагрева равна нулю, то x_curr_val увеличивается на 0
                        double step_len;
                        step_len = PrgEdit.curr_prg_struct[i].prg_sp - prev_sp;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) step_len = 0;
                        else step_len *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        x_curr_val += step_len;
                    }
                    else
                    {
                        // если продолжительность нагрева равна нулю, то x_curr_val увеличивается на 0
                        double step_len;
                       step_len= prev_sp - PrgEdit.curr_prg_struct[i].prg_sp;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) step_len = 0;
                        else step_len *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        x_curr_val += step_len;
                    }
                }
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 4) step_lag_width += 40;
                // базовая уставка - уставка последнего шага, у которого она есть (не переход и не стоп)
                step_type = PrgEdit.curr_prg_struct[i].prg_step_type;
                // Types 0 and 4 leave prev_sp unchanged, so a ramp after them is measured from the
                // last step that has a setpoint.
                if ((step_type == 1) || (step_type == 2) || (step_type == 3)|| (step_type == 6) || (step_type==5 ))
                {
                    prev_sp = PrgEdit.curr_prg_struct[i].prg_sp;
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
                FormattedText scale_text = new FormattedText(MyCommonFunc.GetDotFormat((float)(MinVal+i*(space_height/ValRatio))/10.0f),
                       System.Globalization.CultureInfo.GetCultureInfo("ru-ru"),
                       System.Windows.FlowDirection.LeftToRight,
                       new Typeface("Verdana"), 12, System.Windows.Media.Brushes.Black);
                // Eleven labels run from MinVal to MaxVal in steps of (MaxVal - MinVal) / 10, each
                // shown divided by 10, so a range of 0..1100 reads 0, 11, 22 … 110. Each label's
                // right edge is at x = 65, and it is raised 6 px to sit on its tick height.
                drawingContext.DrawText(scale_text, new Point(left_offset + 55 - scale_text.Width, bottom_offset-(space_height*i+1f) - 6));
            }

            // Рисуем граф
            // откуда начинаем рисовать граф
            double x_start_val = 0;
            // коэффициент Поправка для размещения максимума и минимума на графике для оси абсцисс
            double x_ratio= Math.Max(0, right_offset - (left_offset + LeftInd) - step_lag_width)/(x_curr_val- x_start_val);

            // определяем с чего начать рисовать линию
            double prev_x_curr_val, prev_y_curr_val;
            // x_ratio, set just above, maps program units to the width left after the type 4
            // blocks. x_curr_val was stretched by 1.2 and padded by 10, so a program with no timed
            // length still divides by 10 rather than zero. With 510 px free and 600 units: 600 *
            // 1.2 + 10 = 730, and x_ratio ≈ 0.70.
            Pen Pn1 = new Pen(Brushes.SkyBlue, 2);
            // Heights are measured up from bottom_offset, and a point is drawn at bottom_offset -
            // y; with MinVal 0, 280 px and range 1100, ValRatio ≈ 0.2545 and the start at 200 sits
            // about 51 px above the bottom.
            prev_x_curr_val = 0; prev_sp = 200; prev_y_curr_val = (prev_sp - MinVal) * ValRatio;
            step_type = 1;
            // Third pass: each branch draws from (prev_x_curr_val, prev_y_curr_val) and then moves
            // those to the segment's end, so the next step joins on.
            for (int i = 0; i < StCnt; i++)
            {
                // рисуем участок стабилизации
                if (PrgEdit.curr_prg_struct[i].prg_step_type == 1)
                {
                    // A type 1 hold is a horizontal green line at its setpoint, prg_hold_time *
                    // x_ratio wide. A dotted vertical line joins it to the previous end, except in
                    // the first slot.
                    double hold_width = x_ratio * PrgEdit.curr_prg_struct[i].prg_hold_time;
                    double sp_y = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                    // делаем пунктирную линию
                    if (i > 0)
                    {
                        Pen Pn2 = new Pen(Brushes.Green, 2);
                        Pn2.DashStyle = DashStyles.Dot;
                        drawingContext.DrawLine(Pn2, new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - sp_y));
                    }
                    drawingContext.DrawLine(new Pen(Brushes.Green, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - sp_y-1), new Point(left_offset + LeftInd + prev_x_curr_val + hold_width, bottom_offset - sp_y-1));
                    // задаем размер прямоугольнику

                    prev_y_curr_val = sp_y;
                    // The current step is outlined with 9 px of padding around its segment.
                    if (i == PrgEdit.curr_step)
                    {
                        drawingContext.DrawRectangle(Brushes.Transparent, Pn1,
                            new Rect(left_offset + LeftInd + prev_x_curr_val - 9, bottom_offset - sp_y - 1 - 9, 
                            (left_offset + LeftInd + prev_x_curr_val + 9 + hold_width)-(left_offset + LeftInd + prev_x_curr_val - 9),
                            (bottom_offset - sp_y - 1 + 9) - (bottom_offset - sp_y - 1 - 9)));
                    }
                    prev_x_curr_val += hold_width;
                }
                // таймлаг, то есть изменение температуры во времени
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 2)
                {
                    double step_width = 0;
                    double sp_y = 0;
                    double upper_y = 0;
                    double lower_y = 0;
                    // если температура уменьшается
                    if (prev_sp > PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        // A falling type 2 step gets no ramp: it draws a dotted red drop and
                        // advances only 2 px.
                        step_width = 2;
                        sp_y = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // делаем вертикальную пунктирную линию
                        Pen Pn2 = new Pen(Brushes.Red, 2);
                        Pn2.DashStyle = DashStyles.Dot;
                        drawingContext.DrawLine(Pn2, new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - sp_y-1));
                        upper_y = prev_y_curr_val;
                        lower_y = sp_y;
                    }
                    // если температура увеличивается
                    else
                    {
                        // A rising type 2 step uses the same length formula as the measuring pass,
                        // then converts it to pixels with x_ratio.
                        step_width = (PrgEdit.curr_prg_struct[i].prg_sp - prev_sp);
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) step_width = 0;
                        else step_width *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        step_width *= x_ratio;
                        sp_y = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // рисуем линию
                        drawingContext.DrawLine(new Pen(Brushes.Red, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val + step_width, bottom_offset - sp_y-1));
                        upper_y = sp_y;
                        lower_y = prev_y_curr_val;

                    }
                    prev_y_curr_val = sp_y;

                    // upper_y and lower_y record which end of the segment is higher, so the
                    // outline covers the whole segment; Math.Abs keeps the Rect size non-negative.
                    if (i == PrgEdit.curr_step)
                    {
                        double rect_left = left_offset + LeftInd + prev_x_curr_val - 9;
                        double rect_top = (bottom_offset - upper_y - 1 - 9);
                        double rect_right = left_offset + LeftInd + prev_x_curr_val + 9 + step_width;
                        double rect_bottom = (bottom_offset - lower_y - 1 + 9);
                        drawingContext.DrawRectangle(Brushes.Transparent, Pn1, new Rect(rect_left, rect_top, Math.Abs(rect_right - rect_left), Math.Abs(rect_bottom - rect_top)));
                    }
                    prev_x_curr_val += step_width;
                }
                // таймлаг, то есть изменение температуры во времени
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 3)
                {
                    double step_width = 0;
                    double sp_y = 0;
                    double upper_y = 0;
                    double lower_y = 0;
                    // если температура увеличивается
                    if (prev_sp < PrgEdit.curr_prg_struct[i].prg_sp)
                    {
                        // Type 3 mirrors type 2 in blue with the directions swapped: a rising step
                        // is a dotted jump plus 2 px, and a falling step is a ramp.
                        step_width = 2;
                        sp_y = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // делаем вертикальную пунктирную линию
                        Pen Pn2 = new Pen(Brushes.Blue, 2);
                        Pn2.DashStyle = DashStyles.Dot;
                        drawingContext.DrawLine(Pn2, new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - sp_y-1));
                        lower_y = prev_y_curr_val;
                        upper_y = sp_y;
                    }
                    // если температура уменьшается
                    else
                    {
                        step_width = (prev_sp - PrgEdit.curr_prg_struct[i].prg_sp);
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) step_width = 0;
                        else step_width *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        step_width *= x_ratio;
                        sp_y = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // рисуем линию
                        drawingContext.DrawLine(new Pen(Brushes.Blue, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val + step_width, bottom_offset - sp_y-1));
                        upper_y = prev_y_curr_val;
                        lower_y = sp_y;
                    }

                    prev_y_curr_val = sp_y;

                    if (i == PrgEdit.curr_step)
                    {
                        double rect_left = left_offset + LeftInd + prev_x_curr_val - 9;
                        double rect_top = (bottom_offset - upper_y - 1 - 9);
                        double rect_right = left_offset + LeftInd + prev_x_curr_val + 9 + step_width;
                        double rect_bottom = (bottom_offset - lower_y - 1 + 9);
                        drawingContext.DrawRectangle(Brushes.Transparent, Pn1, new Rect(rect_left, rect_top, Math.Abs(rect_right - rect_left), Math.Abs(rect_bottom - rect_top)));
                    }
                    prev_x_curr_val += step_width;
                }
                // таймлаг, то есть изменение температуры во времени
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 6)
                {
                    // Type 6 draws a violet ramp in either direction, scaled like the other ramps,
                    // and has no jump case; an unchanged setpoint takes the else branch and gives
                    // zero width.
                    double step_width = 0;
                    double sp_y = 0;
                    double upper_y = 0;
                    double lower_y = 0;
                    // если температура увеличивается
                    if (PrgEdit.curr_prg_struct[i].prg_sp >prev_sp)
                    {
                        step_width = PrgEdit.curr_prg_struct[i].prg_sp - prev_sp;
                       if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) step_width = 0;
                        else step_width *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        step_width *= x_ratio;
                        sp_y = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // рисуем линию
                        drawingContext.DrawLine(new Pen(Brushes.Violet, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val + step_width, bottom_offset - sp_y-1));
                        lower_y = prev_y_curr_val;
                        upper_y = sp_y;
                    }
                    // если температура уменьшается
                    else
                    {
                        step_width = prev_sp- PrgEdit.curr_prg_struct[i].prg_sp;
                        if (PrgEdit.curr_prg_struct[i].prg_hold_time == 0) step_width = 0;
                        else step_width *= 60.0f / PrgEdit.curr_prg_struct[i].prg_hold_time;
                        step_width *= x_ratio;
                        sp_y = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                        // рисуем линию
                        drawingContext.DrawLine(new Pen(Brushes.Violet, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val-1), new Point(left_offset + LeftInd + prev_x_curr_val + step_width, bottom_offset - sp_y-1));
                        lower_y = sp_y;
                        upper_y = prev_y_curr_val;

                    }

                    prev_y_curr_val = sp_y;

                    if (i == PrgEdit.curr_step)
                    {
                        double rect_left = left_offset + LeftInd + prev_x_curr_val - 9;
                        double rect_top = (bottom_offset - upper_y - 1 - 9);
                        double rect_right = left_offset + LeftInd + prev_x_curr_val + 9 + step_width;
                        double rect_bottom = (bottom_offset - lower_y - 1 + 9);
                        drawingContext.DrawRectangle(Brushes.Transparent, Pn1, new Rect(rect_left, rect_top, Math.Abs(rect_right - rect_left), Math.Abs(rect_bottom - rect_top)));
                    }
                    prev_x_curr_val += step_width;
                }
                // пошаговый таймлаг
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 4)
                {
                    // приставка
                    double step_width = 40;
                    
                    // Type 4 draws a 40 px line at the current height, ending in a circle of
                    // radius 12 labelled prg_hold_time + 1. It keeps the previous height and
                    // setpoint, and its 40 px are not scaled by x_ratio.
                    drawingContext.DrawLine(new Pen(Brushes.Bisque, 2), new Point(left_offset + LeftInd + prev_x_curr_val, bottom_offset - prev_y_curr_val), new Point(left_offset + LeftInd + prev_x_curr_val + step_width, bottom_offset - prev_y_curr_val));

                    // круг
                    drawingContext.DrawEllipse(Brushes.Green, new Pen(Brushes.LawnGreen, 2), new Point(left_offset + LeftInd + prev_x_curr_val + step_width, bottom_offset - prev_y_curr_val), 12, 12);
                    // вводим число
                    FormattedText st_num = new FormattedText((PrgEdit.curr_prg_struct[i].prg_hold_time + 1).ToString(),
                    System.Globalization.CultureInfo.GetCultureInfo("ru-ru"),
                    System.Windows.FlowDirection.LeftToRight,
                    new Typeface("Verdana"), 12, System.Windows.Media.Brushes.Yellow);
                    // The label is centred on the circle by subtracting half its measured width
                    // and height.
                    drawingContext.DrawText(st_num, new Point(left_offset + LeftInd + prev_x_curr_val + step_width - st_num.Width / 2.0, bottom_offset - prev_y_curr_val - st_num.Height / 2.0));

                    if (i == PrgEdit.curr_step)
                    {
                        // цифры от граница прямоугольника
                        double nearest_to_yaxs = 12;
                        // Here the outline is a 24 px square around the circle only, not around
                        // the lead-in line.
                        double rect_left = left_offset + LeftInd + prev_x_curr_val - nearest_to_yaxs + step_width;
                        double rect_top = bottom_offset - prev_y_curr_val - nearest_to_yaxs;
                       
                        double rect_right = left_offset + LeftInd + prev_x_curr_val + nearest_to_yaxs + step_width;
                        double rect_bottom = bottom_offset - prev_y_curr_val  + nearest_to_yaxs;
                       drawingContext.DrawRectangle(Brushes.Transparent, Pn1, new Rect(rect_left, rect_top, Math.Abs(rect_right - rect_left), Math.Abs(rect_bottom - rect_top)));
                    }

                    // окончание рисования круга

                    prev_x_curr_val += step_width;

                }
                else if (PrgEdit.curr_prg_struct[i].prg_step_type == 5)
                {
                    // Type 5 draws nothing and does not advance x; it only moves the current
                    // height to its setpoint, so the next segment starts there, and it is never
                    // outlined.
                    prev_y_curr_val = (PrgEdit.curr_prg_struct[i].prg_sp - MinVal) * ValRatio;
                }
                // базовая уставка - уставка последнего шага, у которого она есть (не переход и не стоп)
                step_type = PrgEdit.curr_prg_struct[i].prg_step_type;
                if ((step_type == 1) || (step_type == 2) || (step_type == 3) || (step_type == 6) || (step_type == 5))
                {
                    // The setpoint is carried with the same rule as in the measuring pass, so each
                    // ramp is measured from the same previous setpoint in both passes.
                    prev_sp = PrgEdit.curr_prg_struct[i].prg_sp;
                }
            }
        }
    }
}
